/*
 * Covers the main window beyond the master pages. It checks the dashboard cards and lists, project
 * add/edit/delete with region pickers, the profile dialog's logo checks, Excel export, and
 * persistence across a restart. It also covers regions derived from Lokasi at start, the
 * active-project picker filtering the RAB, and the account and logout buttons. Most tests start
 * from XML built by `Table` and `Xml` in the same shape the program saves. They drive the UI
 * through sidebar clicks (`Nav`) and queued `Modals` handlers, then assert on controls, the
 * in-memory tables or the saved file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using RABProApp.Forms;
using Xunit;

namespace RABProApp.Tests;

/// <summary>Dashboard, Data Proyek, Profil Perusahaan, Excel export, restart, project picker and session.</summary>
public class ProjectAndDashboardTests
{
    /// <summary>
    /// The program saves its data to this file, so tests read it after a close or a delete to check
    /// what was persisted.
    /// </summary>
    private static readonly string DataPath = Path.Combine(Application.StartupPath, "RAB_Data.xml");
    private const string Diy = "Daerah Istimewa Yogyakarta";

    [Fact]
    public void DashboardShowsTheCardsTheRabByDivisionAndTheProjects()
    {
        Ui.Sta(() =>
        {
            using var main = Ui.StartMain(xml: Xml(Projects(), Rab(),
                Table("ALAT", "Kode Alat|Nama Peralatan|Satuan Sewa|Tarif Sewa (Rp)", new object[] { "A1", "Molen", "hari", 200000m })));

            // RAB total: 1,000,000 + 5,000,000 + 500,000 = 6,500,000 across both projects, shown
            // in millions as "Rp 6.5 Jt". The expected text is built with the same culture
            // formatting.
            Assert.Equal($"2|Rp {6.5m:0.##} Jt|Rp 0|0|0|1", string.Join("|", new[] { "Proyek", "RAB", "BOQ", "Material", "Upah", "Alat" }
                .Select(c => Ui.Get<Label>(main, $"lblDash{c}Value").Text)));
            // The equipment card sits on the dashboard beside the other five.
            Assert.Same(Ui.Get<Panel>(main, "panelDashboard"), Ui.Get<Panel>(main, "cardAlat").Parent);

            var divisi = Ui.Get<ListView>(main, "lvRABDivisi").Items.Cast<ListViewItem>()
                .Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)));
            // Divisions are summed across all projects: Tanah = 1,000,000 + 500,000 from two rows,
            // Beton = 5,000,000 from one.
            Assert.Equal(new[] { $"Beton|1|{5000000m:N0}", $"Tanah|2|{1500000m:N0}" }, divisi);
            Assert.Equal(new[] { "P-01", "P-02" }, Ui.Get<ListView>(main, "lvRecentProject").Items.Cast<ListViewItem>().Select(i => i.Text));
        });
    }

    [Fact]
    public void ProjectsAreAddedEditedAndDeletedThroughTheInputDialog()
    {
        Ui.Sta(() =>
        {
            using var main = Ui.StartMain();
            Nav(main, "Proyek");
            bool kodeEditableOnAdd = false, kodeLockedOnEdit = false;
            // Queue order gives `Texts` indexes: 0 add form, 1 refusal, 2 added, 3 second form, 4
            // added, 5 edit form, 6 updated, 7 delete confirmation, 8 deleted.
            using var m = new Modals(
                f =>
                {
                    kodeEditableOnAdd = !((TextBox)Inputs(f)["Kode Proyek"]).ReadOnly;
                    // The first save has no region and is refused, and the same dialog is filled
                    // again and saved with its region.
                    FillProject(f, "P-01", "Gedung A", "Bandung", null, null);   // no region yet: refused
                    FillProject(f, "P-01", "Gedung A", "Bandung", "Jawa Barat", "Kota Bandung");
                },
                Ui.Press("OK"), Ui.Press("OK"),
                f => FillProject(f, "P-02", "Jembatan", "Sleman", Diy, "Kabupaten Sleman"),
                Ui.Press("OK"),
                f =>
                {
                    kodeLockedOnEdit = ((TextBox)Inputs(f)["Kode Proyek"]).ReadOnly;
                    Inputs(f)["Nama Proyek"].Text = "Jembatan Kali Code";
                    Ui.Click(f, "Simpan");
                },
                Ui.Press("OK"), Ui.Press("Yes"), Ui.Press("OK"));

            Ui.Click(main, "Tambah");
            Ui.Click(main, "Tambah");
            var grid = Ui.Get<DataGridView>(main, "dgvMaster");
            // Row 1 is P-02, and only its name is changed; the code box is read-only in edit mode.
            grid.CurrentCell = grid.Rows[1].Cells[0];
            Ui.Click(main, "Edit");
            // Row 0 (P-01) is deleted, which leaves P-02.
            grid.CurrentCell = grid.Rows[0].Cells[0];
            Ui.Click(main, "Hapus");

            Assert.True(kodeEditableOnAdd);
            Assert.True(kodeLockedOnEdit);
            Assert.Contains("wajib dipilih", m.Texts[1]);
            Assert.Contains("diperbarui", m.Texts[6]);
            Assert.Contains("dihapus", m.Texts[8]);
            DataRow left = Assert.Single(Ui.Tables(main)["PROYEK"].Rows.Cast<DataRow>());
            // The third column is one the dialog never fills, and it is stored as an empty string.
            Assert.Equal(new object[] { "P-02", "Jembatan Kali Code", "", "Sleman", Diy, "Kabupaten Sleman" }, left.ItemArray);
            Assert.Equal(1, grid.Rows.Count);
        });
    }

    [Fact]
    public void ProfileDialogRefusesALogoOverTwoMegabytesAndShowsTheSavedValues()
    {
        string big = Path.Combine(Path.GetTempPath(), "ProjectAndDashboard_big.png");
        // 2 MB plus one byte of zeros, just over the size limit. The refusal comes from the size
        // alone, before the content is looked at.
        File.WriteAllBytes(big, new byte[2 * 1024 * 1024 + 1]);
        string logo = SmallLogo(), notAnImage = Path.Combine(Path.GetTempPath(), "ProjectAndDashboard_text.png");
        File.WriteAllText(notAnImage, "bukan gambar");
        Ui.Sta(() =>
        {
            using var main = Ui.StartMain();
            Nav(main, "Profil");
            // A file that is no image is refused after a good logo, which stays.
            using var m = EditProfile(main, "PT Bangun Jaya", 3, Ui.ChooseFile(big), Ui.Press("OK"), Ui.ChooseFile(logo), Ui.ChooseFile(notAnImage), Ui.Press("OK"), Ui.Press("OK"));

            // Order: fill form, big file, its refusal, good logo, text file, its refusal, saved.
            // The refusals are therefore at indexes 2 and 5.
            Assert.Contains("terlalu besar", m.Texts[2]);
            Assert.Contains("bukan gambar yang valid", m.Texts[5]);
            Assert.Contains("berhasil disimpan", m.Texts.Last());
            Assert.Equal("PT Bangun Jaya|☎ 022-123456", Ui.Get<Label>(main, "lblProfilNama").Text + "|" + Ui.Get<Label>(main, "lblProfilTelepon").Text);
            Assert.NotNull(Ui.Get<PictureBox>(main, "picProfilLogo").Image);
            // The stored logo is the good file's bytes, so the refused pick after it did not
            // replace it.
            Assert.Equal(File.ReadAllBytes(logo), (byte[])Ui.Tables(main)["PROFIL"].Rows[0]["Logo"]);
        });
    }

    [Fact]
    public void ExportWritesTheModuleRowsToXlsxAndRefusesAnEmptyModule()
    {
        string path = Path.Combine(Path.GetTempPath(), "ProjectAndDashboard_upah.xlsx");
        // The file is deleted first, so the workbook read at the end can only come from this run.
        File.Delete(path);
        Ui.Sta(() =>
        {
            using var main = Ui.StartMain(xml: Xml(Table("UPAH", "Kode Worker|Jenis Pekerja|Satuan|Tarif Upah (Rp)",
                new object[] { "U1", "Tukang", "OH", 150000m }, new object[] { "U2", "Pekerja", "OH", 100000m })));
            using var m = new Modals(Ui.ChooseFile(path), Ui.Press("OK"), Ui.Press("OK"));
            Nav(main, "Upah");
            // UPAH is exported through the file dialog. The empty Alat page is refused before any
            // file dialog, which is why only one `ChooseFile` is queued.
            Ui.Click(main, "Export");
            Nav(main, "Alat");
            Ui.Click(main, "Export");

            Assert.Contains("berhasil diekspor", m.Texts[1]);
            Assert.Contains("Tidak ada data", m.Texts[2]);
        });
        using var wb = new XLWorkbook(path);
        var ws = wb.Worksheet(1);
        // Provinsi and Kabupaten/Kota are exported even though the seeded XML lacks them, so these
        // columns exist once the program has started.
        Assert.Equal("Kode Worker|Jenis Pekerja|Satuan|Tarif Upah (Rp)|Provinsi|Kabupaten/Kota",
            string.Join("|", ws.Row(1).CellsUsed().Select(c => c.GetString())));
        Assert.Equal("Tukang", ws.Cell(2, 2).GetString());
        Assert.Equal(100000, ws.Cell(3, 4).GetDouble());
        // One header row plus the two UPAH rows.
        Assert.Equal(3, ws.LastRowUsed().RowNumber());
    }

    [Fact]
    public void EnteredProjectAndProfileAreThereAfterARestart()
    {
        string logo = SmallLogo();
        string saved = "";
        Ui.Sta(() =>
        {
            using var main = Ui.StartMain();
            Nav(main, "Proyek");
            using (new Modals(f => FillProject(f, "P-07", "Sekolah", "Sleman", Diy, "Kabupaten Sleman"), Ui.Press("OK")))
                Ui.Click(main, "Tambah");
            Nav(main, "Profil");
            EditProfile(main, "CV Karya", 1, Ui.ChooseFile(logo), Ui.Press("OK")).Dispose();
            // Closing the form saves to `DataPath`, and the saved text then seeds the second run.
            main.Close();
            saved = File.ReadAllText(DataPath);
        });
        Ui.Sta(() =>
        {
            // The second run sees only what the first one saved.
            using var main = Ui.StartMain(xml: saved);
            Assert.Equal("1", Ui.Get<Label>(main, "lblDashProyekValue").Text);
            Assert.Equal(new object[] { "P-07", "Sekolah", "", "Sleman", Diy, "Kabupaten Sleman" },
                Ui.Tables(main)["PROYEK"].Rows[0].ItemArray);
            Nav(main, "Profil");
            Assert.Equal("CV Karya", Ui.Get<Label>(main, "lblProfilNama").Text);
            Assert.Equal(File.ReadAllBytes(logo), (byte[])Ui.Tables(main)["PROFIL"].Rows[0]["Logo"]);
        });
    }

    [Fact]
    public void RegionsAreFilledFromLokasiAtStart()
    {
        string saved = "";
        Ui.Sta(() =>
        {
            using var main = Ui.StartMain(xml: Xml(Table("PROYEK", "Kode Proyek|Nama Proyek|Lokasi|Provinsi|Kabupaten/Kota",
                new object[] { "P-01", "Rumah", "Jl. Kaliurang Km 5, Kab. Sleman", null!, null! },
                new object[] { "P-02", "Ruko", "Jl. Asia Afrika, Kota Bandung", null!, null! },
                new object[] { "P-03", "Gudang", "Bandung", null!, null! },
                new object[] { "P-04", "Pos", "Antah Berantah", null!, null! },
                new object[] { "P-05", "Kantor", "Surabaya", "Jawa Barat", "Kota Bandung" })));
            // Longest name first, an exact name before a longer one, "Kota X" before "Kabupaten X"
            // when the location says "Kota"; no match leaves the row blank, a filled row stays.
            Assert.Equal(new[] { Diy + "/Kabupaten Sleman", "Jawa Barat/Kota Bandung",
                "Jawa Barat/Kabupaten Bandung", "/", "Jawa Barat/Kota Bandung" },
                Ui.Tables(main)["PROYEK"].Rows.Cast<DataRow>().Select(r => $"{r["Provinsi"]}/{r["Kabupaten/Kota"]}"));
            // The derived regions are saved on close, not only held in memory.
            main.Close();
            saved = File.ReadAllText(DataPath);
        });
        // "/" in a column name is written in the XML element name as _x002F_.
        Assert.Contains("<Kabupaten_x002F_Kota>Kabupaten Sleman</Kabupaten_x002F_Kota>", saved);
    }

    [Fact]
    public void ActiveProjectPickerFiltersTheRabAndTheSidebarShowsTheLoginAndLogsOut()
    {
        Ui.Sta(() =>
        {
            // The first project is active on start, so the RAB grid below shows P-01's two rows.
            using var main = Ui.StartMain(role: "User", xml: Xml(Projects(), Rab()));
            Nav(main, "RAB");
            var picker = Ui.Get<ComboBox>(main, "cmbProyekAktif");
            var grid = Ui.Get<DataGridView>(main, "dgvMaster");

            Assert.Equal(new[] { "P-01 - Rumah", "P-02 - Ruko" }, picker.Items.Cast<string>());
            Assert.Equal(2, grid.Rows.Count);
            // Changing the selection sets the private `_kodeProyekAktif` and refilters the grid
            // straight away.
            picker.SelectedIndex = 1;
            Assert.Equal("P-02", Ui.Get<string>(main, "_kodeProyekAktif"));
            Assert.Equal("P-02", Assert.Single(grid.Rows.Cast<DataGridViewRow>()).Cells["Kode Proyek"].Value);

            using var m = new Modals(Ui.Press("OK"));
            Ui.Click(main, "Akun Pengguna");
            // The account button shows "Login: admin" even though the form was started with role
            // "User".
            Assert.Equal("Login: admin", m.Texts.Single());
            Ui.Click(main, "Keluar");
            // "Keluar" disposes the main form.
            Assert.True(main.IsDisposed);
        });
    }

    private static DataTable Projects() => Table("PROYEK", "Kode Proyek|Nama Proyek|Lokasi",
        new object[] { "P-01", "Rumah", "Sleman" }, new object[] { "P-02", "Ruko", "Surabaya" });

    private static DataTable Rab() => Table("RAB", "Kode Proyek|No|Divisi|Uraian Pekerjaan|Volume|Satuan|Harga Satuan (Rp)|Total Biaya (Rp)",
        new object[] { "P-01", "1", "Tanah", "Galian", 10m, "m3", 100000m, 1000000m },
        new object[] { "P-01", "2", "Beton", "Kolom", 2m, "m3", 2500000m, 5000000m },
        new object[] { "P-02", "1", "Tanah", "Urugan", 5m, "m3", 100000m, 500000m });

    /// <summary>Column types follow the first row: decimal or text.</summary>
    private static DataTable Table(string name, string columns, params object[][] rows)
    {
        var table = new DataTable(name);
        string[] names = columns.Split('|');
        for (int i = 0; i < names.Length; i++)
            table.Columns.Add(names[i], rows[0][i] is decimal ? typeof(decimal) : typeof(string));
        foreach (object[] row in rows) table.Rows.Add(row);
        return table;
    }

    /// <summary>RAB_Data.xml as the program writes it, schema included.</summary>
    private static string Xml(params DataTable[] tables)
    {
        var ds = new DataSet("RABDatabase");
        ds.Tables.AddRange(tables);
        using var sw = new StringWriter();
        ds.WriteXml(sw, XmlWriteMode.WriteSchema);
        // A StringWriter declares UTF-16. Dropping that declaration keeps the XML from claiming an
        // encoding it is not read or written in.
        return sw.ToString().Replace("encoding=\"utf-16\"", "");
    }

    /// <summary>
    /// The dialog's private `_inputControls` maps column names to their input controls.
    /// </summary>
    private static Dictionary<string, Control> Inputs(Form f) => Ui.Get<Dictionary<string, Control>>(f, "_inputControls");

    private static void FillProject(Form f, string kode, string nama, string lokasi, string? provinsi, string? kabupaten)
    {
        Inputs(f)["Kode Proyek"].Text = kode;
        Inputs(f)["Nama Proyek"].Text = nama;
        Inputs(f)["Lokasi"].Text = lokasi;
        // A null region leaves its picker untouched, and `Simpan` is clicked either way.
        if (provinsi != null) Ui.PickRegion((ComboBox)Inputs(f)["Provinsi"], provinsi);
        if (kabupaten != null) Ui.PickRegion((ComboBox)Inputs(f)["Kabupaten/Kota"], kabupaten);
        Ui.Click(f, "Simpan");
    }

    /// <summary>
    /// The sidebar buttons are named "btnNav" plus the menu word and clicked directly, without
    /// going through their text.
    /// </summary>
    private static void Nav(MainForm main, string menu) => Ui.Get<Button>(main, "btnNav" + menu).PerformClick();

    /// <summary>"Edit Profil": fills the dialog, presses "Pilih Logo" logoPicks times, saves; dialogs answer the rest.</summary>
    private static Modals EditProfile(MainForm main, string name, int logoPicks, params Action<Form>[] dialogs)
    {
        Action<Form> fill = f =>
        {
            Ui.Get<TextBox>(f, "txtNamaPerusahaan").Text = name;
            Ui.Get<TextBox>(f, "txtTelepon").Text = "022-123456";
            for (int i = 0; i < logoPicks; i++) Ui.Click(f, "Pilih Logo");
            Ui.Click(f, "Simpan");
        };
        // The returned `Modals` is still active so its `Texts` can be read; the caller disposes
        // it.
        var m = new Modals(new[] { fill }.Concat(dialogs).ToArray());
        Ui.Click(main, "Edit Profil");
        return m;
    }

    private static string SmallLogo()
    {
        string path = Path.Combine(Path.GetTempPath(), "ProjectAndDashboard_logo.png");
        // A real 40×20 PNG at a fixed temp path, rewritten on every call, used as the accepted
        // logo.
        using (var bmp = new Bitmap(40, 20)) bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
        return path;
    }
}
