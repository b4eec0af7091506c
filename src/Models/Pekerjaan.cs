namespace RABProApp.Models
{
    /// <summary>
    /// One work item of the Pekerjaan table (DatabaseService) and of the HTML report
    /// (PdfExportService).
    /// </summary>
    public class Pekerjaan
    {
        public int Id { get; set; }
        public string Kategori { get; set; } = string.Empty;
        public string NamaPekerjaan { get; set; } = string.Empty;
        public decimal Volume { get; set; }
        public string Satuan { get; set; } = string.Empty;
        public decimal HargaSatuan { get; set; }
        public decimal TotalBiaya => Volume * HargaSatuan;
    }
}
