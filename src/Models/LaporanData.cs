/*
 * Holds the data for the PDF reports as plain settable properties. A base class carries the
 * company and project header. A cost layer adds contacts, signatories and recap amounts. Three
 * concrete reports each add one DataTable of rows: RAB and BOQ build on the cost layer, and Kurva
 * S builds directly on the header. Strings start empty and tables start as new empty DataTables,
 * so an unfilled report has blank values rather than nulls.
 */
using System.Data;

namespace RABProApp.Models
{
    /// <summary>
    /// What every PDF report prints in its header: the company profile and the active project.
    /// </summary>
    public abstract class LaporanProyekData
    {
        public string NamaPerusahaan { get; set; } = string.Empty;
        /// <summary>
        /// The only member here that may be null, so code reading the logo has to allow for a
        /// report without one.
        /// </summary>
        public byte[]? LogoPerusahaan { get; set; }
        public string KodeProyek { get; set; } = string.Empty;
        public string NamaProyek { get; set; } = string.Empty;
        public string KlienProyek { get; set; } = string.Empty;
        public string LokasiProyek { get; set; } = string.Empty;
    }

    /// <summary>
    /// The RAB and BOQ reports add the company's contacts, the signatories and the recap.
    /// </summary>
    public abstract class LaporanBiayaData : LaporanProyekData
    {
        public string AlamatPerusahaan { get; set; } = string.Empty;
        public string TeleponPerusahaan { get; set; } = string.Empty;
        public string EmailPerusahaan { get; set; } = string.Empty;

        public string NamaDrafter { get; set; } = string.Empty;
        public string JabatanDrafter { get; set; } = string.Empty;
        public string NamaPenyetuju { get; set; } = string.Empty;
        public string JabatanPenyetuju { get; set; } = string.Empty;

        /// <summary>
        /// Nothing here derives these amounts from one another: GrandTotal, the profit, contingency
        /// and PPN values and the subtotal hold exactly what the caller sets.
        /// </summary>
        public decimal TotalPekerjaan { get; set; }
        public decimal PersenProfit { get; set; }
        public decimal NilaiProfit { get; set; }
        public decimal PersenContingency { get; set; }
        public decimal NilaiContingency { get; set; }
        public decimal SubtotalSebelumPPN { get; set; }
        public decimal PersenPPN { get; set; }
        public decimal NilaiPPN { get; set; }
        public decimal GrandTotal { get; set; }
    }

    public class LaporanRabData : LaporanBiayaData
    {
        public DataTable DataRab { get; set; } = new DataTable();
    }

    public class LaporanBoqData : LaporanBiayaData
    {
        public DataTable DataBoq { get; set; } = new DataTable();
    }

    public class LaporanKurvaSData : LaporanProyekData
    {
        public DataTable DataKurvaS { get; set; } = new DataTable();
    }
}
