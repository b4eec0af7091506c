/*
 * Checks the AHS picker that "GenerateRAB" opens, end to end: it lists only the AHS rows of the
 * active project's region, and it turns the ticked codes and typed volumes into numbered RAB rows
 * costed at volume times unit cost. A second run checks three more things: codes already in the
 * RAB come up pre-ticked, a zero volume is refused, and replacing existing rows asks for
 * confirmation first. Each modal is answered by a queued handler in `Modals`, and its shown text
 * is read back from `Texts` afterwards.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RABProApp.Tests
{
    public class GenerateRabTests
    {
        /// <summary>Ticks the listed AHS codes of the modal with their volumes and presses OK.</summary>
        private static System.Action<Form> Tick(params (string kode, string volume)[] picks) => f =>
        {
            // The picker grid is found by its "Pilih" checkbox column rather than by name.
            var grid = Ui.Find<DataGridView>(f, g => g.Columns.Contains("Pilih"));
            foreach (DataGridViewRow row in grid.Rows)
            {
                // `FirstOrDefault` on a value tuple returns (null, null) when the code is not
                // listed, so a null `kode` means "not picked".
                var pick = picks.FirstOrDefault(p => p.kode == (string)row.Cells["Kode AHS"].Value);
                // Every row is set, not only the listed ones, so one call unticks anything ticked
                // earlier, including pre-ticked rows.
                row.Cells["Pilih"].Value = pick.kode != null;
                row.Cells["Volume"].Value = pick.volume ?? "";
            }
            Ui.Click(f, "Generate RAB");
        };

        [Fact]
        public void GenerateRabListsTheRegionsAhsAndReplacesTheProjectsRab()
        {
            Ui.Sta(() =>
            {
                using var main = Ui.StartMain();
                var tables = Ui.Tables(main);
                tables["PROYEK"].Rows.Add("P-01", "Gedung Kantor", "PT Klien", "Bandung");
                var proyek = tables["PROYEK"].Rows[0];
                proyek["Provinsi"] = "Jawa Barat";
                proyek["Kabupaten/Kota"] = "Kota Bandung";
                foreach (var (kode, item, harga, kab) in new[] {
                    ("A.01", "Galian tanah", 100000m, "Kota Bandung"), ("A.02", "Urugan pasir", 250000m, "Kota Bandung"),
                    ("A.03", "Pasang bata", 180000m, "Kota Bandung"), ("B.01", "Galian Surabaya", 90000m, "Kota Surabaya") })
                {
                    var ahs = tables["ANALISA"].NewRow();
                    ahs["Kode AHS"] = kode; ahs["Item Pekerjaan"] = item; ahs["Satuan"] = "m3"; ahs["Divisi"] = "PEKERJAAN PERSIAPAN";
                    ahs["Biaya Satuan AHS (Rp)"] = harga; ahs["Provinsi"] = kab == "Kota Bandung" ? "Jawa Barat" : "Jawa Timur"; ahs["Kabupaten/Kota"] = kab;
                    tables["ANALISA"].Rows.Add(ahs);
                }
                Ui.Call(main, "LoadProyekAktif");

                var listed = new List<string>();
                // The handler records the listed codes before ticking, so the region filter can be
                // checked: B.01 belongs to Kota Surabaya and must not appear.
                using (var modals = new Modals(f => { listed.AddRange(Ui.Find<DataGridView>(f, g => g.Columns.Contains("Pilih")).Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Kode AHS"].Value)); Tick(("A.01", "10"), ("A.03", "2,5"))(f); }, Ui.Press("OK")))
                    Ui.Call(main, "GenerateRAB");

                Assert.Equal(new[] { "A.01", "A.02", "A.03" }, listed);
                var rab = tables["RAB"].Select("[Kode Proyek] = 'P-01'");
                // RAB rows are renumbered from 1 for the picked codes only, so A.03 gets "2"
                // rather than its position in the list.
                Assert.Equal(new[] { "1", "2" }, rab.Select(r => r["No"].ToString()));
                // 10 × 100,000 = 1,000,000 and 2,5 × 180,000 = 450,000, so the comma volume is
                // read as 2.5.
                Assert.Equal(new[] { 1000000m, 450000m }, rab.Select(r => (decimal)r["Total Biaya (Rp)"]));

                // Again: the two come pre-ticked, a volume of 0 is refused, and replacing asks first.
                bool[] preTicked = null!;
                using (var modals = new Modals(f =>
                {
                    var grid = Ui.Find<DataGridView>(f, g => g.Columns.Contains("Pilih"));
                    preTicked = grid.Rows.Cast<DataGridViewRow>().Select(r => (bool)r.Cells["Pilih"].Value).ToArray();
                    // The first `Tick` with volume 0 is refused with a message and leaves the
                    // picker open. The second `Tick` runs on the same form and unticks A.01 and
                    // A.03, so only A.02 is generated.
                    Tick(("A.02", "0"))(f);
                    Tick(("A.02", "4"))(f);
                }, Ui.Press("OK"), Ui.Press("Yes"), Ui.Press("OK")))
                {
                    Ui.Call(main, "GenerateRAB");
                    // `Texts[1]` and `Texts[2]` are the two message boxes that follow the picker,
                    // in the order they were answered: OK, then Yes.
                    Assert.Contains("lebih besar dari 0", modals.Texts[1]);
                    Assert.Contains("sudah memiliki 2 baris", modals.Texts[2]);
                }
                Assert.Equal(new[] { true, false, true }, preTicked);
                // The replaced RAB holds just A.02: 4 × 250,000 = 1,000,000.
                Assert.Equal(1000000m, (decimal)tables["RAB"].Select("[Kode Proyek] = 'P-01'").Single()["Total Biaya (Rp)"]);
            });
        }
    }
}
