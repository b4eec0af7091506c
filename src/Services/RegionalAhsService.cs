/*
 * Builds and maintains an in-memory regional pricing and AHS data model, held as DataTables inside
 * a caller-owned dictionary keyed by table name. EnsureSchema creates whichever of the seven
 * tables are missing, and the Add and Find helpers call it first so they can index the dictionary
 * directly. Region rows form a two-level tree: PROVINSI rows have no ParentId, and KABUPATEN_KOTA
 * rows point at a province Id. Regions arrive from fixed test seeds, a built-in offline list or an
 * online region-code service, each through a get-or-create by Code. NormalizeRegions later
 * deactivates duplicates so the filtered region queries return one row per name. Every change is
 * made in place on the shared tables, and no method here writes them anywhere else.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RABProApp.Services;

/// <summary>
/// Regional/AHS backend foundation: schema + helpers only.
/// </summary>
public static class RegionalAhsService
{
    // ===================================================================
    // TABLE NAMES
    // ===================================================================
    public const string TableRegions = "REGIONS";
    /// <summary>
    /// Each constant is both the key used in moduleTables and the DataTable's TableName, because
    /// every Ensure method builds its table with the same constant it stores it under. Code that
    /// looks tables up by hand must use these exact uppercase strings, since the dictionary
    /// compares keys with whatever comparer the caller created it with.
    /// </summary>
    public const string TablePricePeriods = "PRICE_PERIODS";
    public const string TableComponents = "COMPONENTS";
    public const string TableComponentPrices = "COMPONENT_PRICES";
    public const string TableAhsVersions = "AHS_VERSIONS";
    public const string TableAhsVersionDetails = "AHS_VERSION_DETAILS";
    public const string TableRabDetailComponents = "RAB_DETAIL_COMPONENTS";

    // ===================================================================
    // SCHEMA HELPERS
    // ===================================================================
    /// <summary>
    /// Ensures all regional/AHS backend tables exist with correct columns & types.
    /// Safe to call multiple times (idempotent).
    /// </summary>
    public static void EnsureSchema(Dictionary<string, DataTable> moduleTables)
    {
        // A null dictionary is rejected with an exception here. The read-only helpers further down
        // instead return null, an empty list or false for a null dictionary.
        if (moduleTables == null) throw new ArgumentNullException(nameof(moduleTables));

        // Each Ensure step is independent and only fills a slot that is missing or null. Their
        // order therefore decides only which tables get created, never what is in them. Calling
        // EnsureSchema on a dictionary that already holds all seven tables changes nothing.
        EnsureRegions(moduleTables);
        EnsurePricePeriods(moduleTables);
        EnsureComponents(moduleTables);
        EnsureComponentPrices(moduleTables);
        EnsureAhsVersions(moduleTables);
        EnsureAhsVersionDetails(moduleTables);
        EnsureRabDetailComponents(moduleTables);
    }

    /// <summary>
    /// Creates the region tree table only when the REGIONS slot is absent or null. An existing
    /// table is kept as it is, whatever columns it has. Code that reads Level, Code or ParentId
    /// therefore relies on the table having been built here or with the same column names.
    /// </summary>
    private static void EnsureRegions(Dictionary<string, DataTable> tables)
    {
        // ContainsKey combined with a null check means a key mapped to null counts as missing and
        // gets a fresh, empty table.
        if (tables.ContainsKey(TableRegions) && tables[TableRegions] != null)
            return;

        var dt = new DataTable(TableRegions);
        dt.Columns.Add("Id", typeof(int));
        dt.Columns.Add("ParentId", typeof(int));       // NULL = root provinsi
        dt.Columns.Add("Code", typeof(string));        // e.g. "BDG", "JKT-01"
        dt.Columns.Add("Name", typeof(string));        // e.g. "Kota Bandung"
        dt.Columns.Add("Level", typeof(string));       // "PROVINSI" | "KABUPATEN_KOTA"
        // IsActive drives soft deletion. DeleteRegion and NormalizeRegions clear it instead of
        // removing rows, and GetProvinsi and GetKabupatenKota skip rows where it is false or
        // DBNull.
        dt.Columns.Add("IsActive", typeof(bool));

        // With auto-increment, DataTable.NewRow hands out the next Id before the row is added, so
        // helpers can read a new row's Id right after Rows.Add. With seed 1 and step 1, the first
        // three rows created in an empty table get Ids 1, 2 and 3.
        dt.Columns["Id"].AutoIncrement = true;
        dt.Columns["Id"].AutoIncrementSeed = 1;
        dt.Columns["Id"].AutoIncrementStep = 1;
        // Province rows hold DBNull here. Every query below that reads ParentId checks for DBNull
        // before converting or comparing it.
        dt.Columns["ParentId"].AllowDBNull = true;
        // This default makes a row from NewRow start active even if a caller never sets the
        // column. The Add helpers also set it to true explicitly.
        dt.Columns["IsActive"].DefaultValue = true;

        // Assigning through the indexer adds the key, or replaces a null entry, in the caller's
        // own dictionary. Every later call that shares this dictionary then sees the new table.
        tables[TableRegions] = dt;
    }

    /// <summary>
    /// Price periods are stored only; nothing in this class reads them back. FindComponentPrice
    /// matches a period purely by its Id, not by Year, Month or the date range.
    /// </summary>
    private static void EnsurePricePeriods(Dictionary<string, DataTable> tables)
    {
        if (tables.ContainsKey(TablePricePeriods) && tables[TablePricePeriods] != null)
            return;

        var dt = new DataTable(TablePricePeriods);
        dt.Columns.Add("Id", typeof(int));
        dt.Columns.Add("Name", typeof(string));            // e.g. "Medio 2026-H1"
        dt.Columns.Add("Year", typeof(int));               // tahun harga
        dt.Columns.Add("Month", typeof(int));              // bulan awal (opsional)
        dt.Columns.Add("StartDate", typeof(DateTime));     // tanggal mulai berlaku
        dt.Columns.Add("EndDate", typeof(DateTime));       // tanggal akhir berlaku
        dt.Columns.Add("IsActive", typeof(bool));
        dt.Columns.Add("Description", typeof(string));

        dt.Columns["Id"].AutoIncrement = true;
        dt.Columns["Id"].AutoIncrementSeed = 1;
        dt.Columns["Id"].AutoIncrementStep = 1;
        // Month and both dates are the columns AddPricePeriod fills with DBNull when the matching
        // nullable argument has no value.
        dt.Columns["Month"].AllowDBNull = true;
        dt.Columns["StartDate"].AllowDBNull = true;
        dt.Columns["EndDate"].AllowDBNull = true;
        dt.Columns["Description"].AllowDBNull = true;
        dt.Columns["IsActive"].DefaultValue = true;

        tables[TablePricePeriods] = dt;
    }

    /// <summary>
    /// This is the component catalogue that COMPONENT_PRICES, AHS_VERSION_DETAILS and
    /// RAB_DETAIL_COMPONENTS refer to through integer ComponentId columns. No DataRelation or
    /// constraint links the tables, so a ComponentId with no matching component is stored without
    /// complaint.
    /// </summary>
    private static void EnsureComponents(Dictionary<string, DataTable> tables)
    {
        if (tables.ContainsKey(TableComponents) && tables[TableComponents] != null)
            return;

        var dt = new DataTable(TableComponents);
        dt.Columns.Add("Id", typeof(int));
        dt.Columns.Add("Code", typeof(string));
        dt.Columns.Add("Name", typeof(string));
        dt.Columns.Add("Category", typeof(string));        // TENAGA_KERJA | BAHAN | ALAT
        dt.Columns.Add("Unit", typeof(string));            // OH | jam | kg | m3 ...
        dt.Columns.Add("Description", typeof(string));
        dt.Columns.Add("IsActive", typeof(bool));

        dt.Columns["Id"].AutoIncrement = true;
        dt.Columns["Id"].AutoIncrementSeed = 1;
        dt.Columns["Id"].AutoIncrementStep = 1;
        dt.Columns["Description"].AllowDBNull = true;
        dt.Columns["IsActive"].DefaultValue = true;

        tables[TableComponents] = dt;
    }

    /// <summary>
    /// The table holds prices per component, region and price period, but no unique constraint is
    /// declared. Several rows with the same triple may exist; FindComponentPrice resolves that by
    /// taking the active one with the highest Id.
    /// </summary>
    private static void EnsureComponentPrices(Dictionary<string, DataTable> tables)
    {
        if (tables.ContainsKey(TableComponentPrices) && tables[TableComponentPrices] != null)
            return;

        var dt = new DataTable(TableComponentPrices);
        dt.Columns.Add("Id", typeof(int));
        dt.Columns.Add("ComponentId", typeof(int));
        dt.Columns.Add("RegionId", typeof(int));
        dt.Columns.Add("PricePeriodId", typeof(int));
        // Decimal holds monetary values such as 12500.50 exactly, with no binary rounding.
        // AddComponentPrice rejects negatives before a row is created.
        dt.Columns.Add("UnitPrice", typeof(decimal));
        dt.Columns.Add("Source", typeof(string));          // medio | disnaker | manual | import
        dt.Columns.Add("SourceNumber", typeof(string));    // nomor surat / referensi
        dt.Columns.Add("SourceDate", typeof(DateTime));    // tanggal surat sumber
        dt.Columns.Add("Notes", typeof(string));
        dt.Columns.Add("IsActive", typeof(bool));

        dt.Columns["Id"].AutoIncrement = true;
        dt.Columns["Id"].AutoIncrementSeed = 1;
        dt.Columns["Id"].AutoIncrementStep = 1;
        dt.Columns["SourceNumber"].AllowDBNull = true;
        dt.Columns["SourceDate"].AllowDBNull = true;
        dt.Columns["Notes"].AllowDBNull = true;
        dt.Columns["IsActive"].DefaultValue = true;

        tables[TableComponentPrices] = dt;
    }

    /// <summary>
    /// Holds versions of an AHS entry keyed by AhsId, which is a string, unlike the integer keys
    /// elsewhere in this schema. The component lines of each version live in AHS_VERSION_DETAILS
    /// and point back here through their integer AhsVersionId.
    /// </summary>
    private static void EnsureAhsVersions(Dictionary<string, DataTable> tables)
    {
        if (tables.ContainsKey(TableAhsVersions) && tables[TableAhsVersions] != null)
            return;

        var dt = new DataTable(TableAhsVersions);
        dt.Columns.Add("Id", typeof(int));
        dt.Columns.Add("AhsId", typeof(string));           // FK → AHS.Id (AHS_ID)
        dt.Columns.Add("VersionNo", typeof(string));       // e.g. "1.0.0" atau "2026-H1"
        dt.Columns.Add("EffectiveDate", typeof(DateTime));
        dt.Columns.Add("Source", typeof(string));
        dt.Columns.Add("Notes", typeof(string));
        dt.Columns.Add("IsActive", typeof(bool));

        dt.Columns["Id"].AutoIncrement = true;
        dt.Columns["Id"].AutoIncrementSeed = 1;
        dt.Columns["Id"].AutoIncrementStep = 1;
        dt.Columns["EffectiveDate"].AllowDBNull = true;
        dt.Columns["Source"].AllowDBNull = true;
        dt.Columns["Notes"].AllowDBNull = true;
        dt.Columns["IsActive"].DefaultValue = true;

        tables[TableAhsVersions] = dt;
    }

    /// <summary>
    /// Each detail row ties one component and its coefficient to an AHS version by AhsVersionId. No
    /// helper in this class adds or reads these rows, so their ordering and contents are up to
    /// whoever fills the table.
    /// </summary>
    private static void EnsureAhsVersionDetails(Dictionary<string, DataTable> tables)
    {
        if (tables.ContainsKey(TableAhsVersionDetails) && tables[TableAhsVersionDetails] != null)
            return;

        var dt = new DataTable(TableAhsVersionDetails);
        dt.Columns.Add("Id", typeof(int));
        dt.Columns.Add("AhsVersionId", typeof(int));
        dt.Columns.Add("ComponentId", typeof(int));
        dt.Columns.Add("Coefficient", typeof(decimal));    // koefisien/volume komponen
        dt.Columns.Add("SortOrder", typeof(int));
        dt.Columns.Add("Notes", typeof(string));

        dt.Columns["Id"].AutoIncrement = true;
        dt.Columns["Id"].AutoIncrementSeed = 1;
        dt.Columns["Id"].AutoIncrementStep = 1;
        dt.Columns["Notes"].AllowDBNull = true;

        tables[TableAhsVersionDetails] = dt;
    }

    /// <summary>
    /// Holds per-component lines of a RAB detail, keeping a region and price period next to the
    /// coefficient, unit price and subtotal. No helper in this class adds or reads these rows.
    /// </summary>
    private static void EnsureRabDetailComponents(Dictionary<string, DataTable> tables)
    {
        if (tables.ContainsKey(TableRabDetailComponents) && tables[TableRabDetailComponents] != null)
            return;

        var dt = new DataTable(TableRabDetailComponents);
        dt.Columns.Add("Id", typeof(int));
        dt.Columns.Add("RabDetailId", typeof(string));     // FK → RAB_DETAIL.Id
        dt.Columns.Add("ComponentId", typeof(int));
        dt.Columns.Add("Coefficient", typeof(decimal));
        dt.Columns.Add("UnitPrice", typeof(decimal));
        dt.Columns.Add("Subtotal", typeof(decimal));
        dt.Columns.Add("Source", typeof(string));          // AHS import | manual
        dt.Columns.Add("RegionId", typeof(int));
        dt.Columns.Add("PricePeriodId", typeof(int));

        dt.Columns["Id"].AutoIncrement = true;
        dt.Columns["Id"].AutoIncrementSeed = 1;
        dt.Columns["Id"].AutoIncrementStep = 1;
        dt.Columns["Source"].AllowDBNull = true;

        tables[TableRabDetailComponents] = dt;
    }

    // ===================================================================
    // GENERIC ROW HELPERS
    // ===================================================================
    public static DataTable? GetTable(Dictionary<string, DataTable> moduleTables, string tableName)
    {
        // Unlike the Add helpers, this does not create missing tables. A null result means the
        // dictionary is null, the key was never added, or the key maps to null. A null tableName
        // reaches TryGetValue, which throws ArgumentNullException for a null key.
        if (moduleTables == null) return null;
        return moduleTables.TryGetValue(tableName, out var dt) ? dt : null;
    }

    // ----- REGIONS -----
    public static DataRow AddRegion(Dictionary<string, DataTable> moduleTables,
        string code, string name, string level, int? parentId = null)
    {
        // EnsureSchema runs first so the indexer on the next line cannot throw
        // KeyNotFoundException on a fresh dictionary. It also throws ArgumentNullException when
        // moduleTables is null.
        EnsureSchema(moduleTables);
        var dt = moduleTables[TableRegions];
        var row = dt.NewRow();
        // Null arguments become empty strings and other values are trimmed, so " BDG " is stored
        // as "BDG". Nothing checks that the code is unique or that Level is one of the two values
        // the queries recognise; a level stored as "Provinsi" would not be returned by
        // GetProvinsi.
        row["Code"] = code?.Trim() ?? string.Empty;
        row["Name"] = name?.Trim() ?? string.Empty;
        row["Level"] = level?.Trim() ?? string.Empty;
        row["IsActive"] = true;
        // The parent Id is written as given, without checking that such a region exists or that it
        // is a province. A null parent marks a root row.
        if (parentId.HasValue)
            row["ParentId"] = parentId.Value;
        else
            row["ParentId"] = DBNull.Value;
        // Once added, the returned DataRow is already part of REGIONS with its generated Id set,
        // so callers can read row["Id"] immediately.
        dt.Rows.Add(row);
        return row;
    }

    // ----- PRICE PERIODS -----
    public static DataRow AddPricePeriod(Dictionary<string, DataTable> moduleTables,
        string name, int year, int? month, DateTime? startDate, DateTime? endDate,
        string? description = null)
    {
        EnsureSchema(moduleTables);
        var dt = moduleTables[TablePricePeriods];
        var row = dt.NewRow();
        row["Name"] = name?.Trim() ?? string.Empty;
        row["Year"] = year;
        // Each nullable argument maps to DBNull when it has no value. For example, month null with
        // a startDate gives Month = DBNull and StartDate = that date. Year, Month and both dates
        // are stored as given, with no range or ordering check.
        row["Month"] = month.HasValue ? month.Value : DBNull.Value;
        row["StartDate"] = startDate.HasValue ? startDate.Value : DBNull.Value;
        row["EndDate"] = endDate.HasValue ? endDate.Value : DBNull.Value;
        row["IsActive"] = true;
        // A description that is null, empty or only whitespace becomes DBNull. Name works
        // differently: null turns into "".
        row["Description"] = !string.IsNullOrWhiteSpace(description) ? description.Trim() : DBNull.Value;
        dt.Rows.Add(row);
        return row;
    }

    // ----- COMPONENTS -----
    public static DataRow AddComponent(Dictionary<string, DataTable> moduleTables,
        string code, string name, string category, string unit, string? description = null)
    {
        EnsureSchema(moduleTables);
        var dt = moduleTables[TableComponents];
        var row = dt.NewRow();
        // Code, Name, Category and Unit are trimmed, and null becomes empty, while a blank
        // description becomes DBNull. Category is stored exactly as passed, so the listed category
        // values are a convention rather than something this method checks.
        row["Code"] = code?.Trim() ?? string.Empty;
        row["Name"] = name?.Trim() ?? string.Empty;
        row["Category"] = category?.Trim() ?? string.Empty;
        row["Unit"] = unit?.Trim() ?? string.Empty;
        row["Description"] = !string.IsNullOrWhiteSpace(description) ? description.Trim() : DBNull.Value;
        row["IsActive"] = true;
        dt.Rows.Add(row);
        return row;
    }

    // ----- COMPONENT PRICES -----
    public static DataRow AddComponentPrice(Dictionary<string, DataTable> moduleTables,
        int componentId, int regionId, int pricePeriodId, decimal unitPrice,
        string? source = null, string? sourceNumber = null, DateTime? sourceDate = null,
        string? notes = null)
    {
        // The schema step runs before the price check, so a call that fails with a negative
        // unitPrice may still have created missing tables. Zero passes; only values below zero
        // throw.
        EnsureSchema(moduleTables);
        if (unitPrice < 0) throw new ArgumentOutOfRangeException(nameof(unitPrice));

        var dt = moduleTables[TableComponentPrices];
        var row = dt.NewRow();
        // The three key values are stored without checking that matching COMPONENTS, REGIONS or
        // PRICE_PERIODS rows exist.
        row["ComponentId"] = componentId;
        row["RegionId"] = regionId;
        row["PricePeriodId"] = pricePeriodId;
        row["UnitPrice"] = unitPrice;
        // All optional text fields follow one rule: null, empty or whitespace becomes DBNull, and
        // anything else is trimmed. For example, source "  manual " is stored as "manual".
        row["Source"] = !string.IsNullOrWhiteSpace(source) ? source.Trim() : DBNull.Value;
        row["SourceNumber"] = !string.IsNullOrWhiteSpace(sourceNumber) ? sourceNumber.Trim() : DBNull.Value;
        row["SourceDate"] = sourceDate.HasValue ? sourceDate.Value : DBNull.Value;
        row["Notes"] = !string.IsNullOrWhiteSpace(notes) ? notes.Trim() : DBNull.Value;
        // A new price is always active and leaves older rows for the same component, region and
        // period untouched. FindComponentPrice picks the newest of them by Id.
        row["IsActive"] = true;
        dt.Rows.Add(row);
        return row;
    }

    /// <summary>
    /// Returns UnitPrice for (ComponentId, RegionId, PricePeriodId) if found.
    /// When several active rows match, the one with the highest Id wins.
    /// </summary>
    public static decimal? FindComponentPrice(Dictionary<string, DataTable> moduleTables,
        int componentId, int regionId, int pricePeriodId)
    {
        // Because the schema is ensured first, the lookup can run on a fresh dictionary, where it
        // finds no rows and returns null.
        EnsureSchema(moduleTables);
        var dt = moduleTables[TableComponentPrices];
        // Every row is scanned, and all four conditions must hold. Matches are then ordered by Id
        // descending: for matching rows with Ids 3 (price 100) and 7 (price 120), Id 7 comes first
        // and 120 is returned. Inactive matches are skipped entirely, so deactivating Id 7 makes
        // the same call return 100.
        var row = dt.AsEnumerable()
            .Where(r =>
                Convert.ToInt32(r["ComponentId"], System.Globalization.CultureInfo.InvariantCulture) == componentId &&
                Convert.ToInt32(r["RegionId"], System.Globalization.CultureInfo.InvariantCulture) == regionId &&
                Convert.ToInt32(r["PricePeriodId"], System.Globalization.CultureInfo.InvariantCulture) == pricePeriodId &&
                Convert.ToBoolean(r["IsActive"], System.Globalization.CultureInfo.InvariantCulture))
            .OrderByDescending(r => Convert.ToInt32(r["Id"], System.Globalization.CultureInfo.InvariantCulture))
            .FirstOrDefault();

        // Null comes back both when nothing matches and when the chosen row's UnitPrice is DBNull.
        // A stored zero is returned as 0, not null.
        if (row == null || row["UnitPrice"] == DBNull.Value)
            return null;
        // The conversion uses the invariant culture. A value read from the decimal column comes
        // back unchanged, for example 125000.50.
        return Convert.ToDecimal(row["UnitPrice"], System.Globalization.CultureInfo.InvariantCulture);
    }

    // ===================================================================
    // FILTER HELPERS
    // ===================================================================

    /// <summary>
    /// Returns every REGIONS row, regardless of level or active state.
    /// </summary>
    public static List<DataRow> GetRegions(Dictionary<string, DataTable> moduleTables)
    {
        // A missing or null REGIONS table yields an empty list rather than an exception, and the
        // schema is not created. The list is new, but it holds the table's own DataRow objects, so
        // editing a returned row edits the table.
        var result = new List<DataRow>();
        if (moduleTables == null || !moduleTables.ContainsKey(TableRegions) || moduleTables[TableRegions] == null)
            return result;

        var dt = moduleTables[TableRegions];
        // No filter is applied. Inactive rows, rows deactivated by NormalizeRegions and rows of
        // any Level are all included, in table order.
        foreach (DataRow row in dt.Rows)
        {
            result.Add(row);
        }
        return result;
    }

    /// <summary>
    /// Returns PROVINSI rows (Level = "PROVINSI").
    /// Active-only. Sorted by Name ASC. NEVER mixes KABUPATEN_KOTA.
    /// </summary>
    public static List<DataRow> GetProvinsi(Dictionary<string, DataTable> moduleTables)
    {
        var result = new List<DataRow>();
        if (moduleTables == null || !moduleTables.ContainsKey(TableRegions) || moduleTables[TableRegions] == null)
            return result;

        // Rows are gathered in two stages. The loop keeps active PROVINSI rows; the returned query
        // then merges rows whose trimmed names match ignoring case. For each name it keeps the row
        // whose Code parses as an int, falling back to the lowest Id, and finally sorts by Name
        // with the default string comparer. For example, "Jawa Barat" with Code JABAR and Id 1 and
        // "jawa barat" with Code 32 and Id 6 form one group, and only the Id 6 row is returned.
        var dt = moduleTables[TableRegions];
        foreach (DataRow row in dt.Rows)
        {
            // Level is compared exactly and case-sensitively, without trimming. A DBNull IsActive
            // counts as inactive.
            if (row["Level"] != DBNull.Value && row["Level"].ToString() == "PROVINSI" &&
                row["IsActive"] != DBNull.Value && Convert.ToBoolean(row["IsActive"]))
            {
                // Only the returned list is de-duplicated. The losing rows stay active in the
                // table until NormalizeRegions deactivates them.
                result.Add(row);
            }
        }
        // Deduplicate by trimmed name (case-insensitive), keep numeric code / lowest Id
        return result
            .GroupBy(r => (r["Name"]?.ToString()?.Trim() ?? ""), StringComparer.OrdinalIgnoreCase)
            .Select(g => g.OrderByDescending(r =>
                    int.TryParse(r["Code"]?.ToString(), out _)) // prefer numeric codes
                .ThenBy(r => r["Id"])
                .First())
            .OrderBy(r => r["Name"]?.ToString())
            .ToList();
    }

    /// <summary>
    /// Returns KABUPATEN_KOTA rows whose ParentId matches the given parent.
    /// Active-only. Sorted by Name ASC. NEVER mixes PROVINSI.
    /// </summary>
    public static List<DataRow> GetKabupatenKota(Dictionary<string, DataTable> moduleTables, string parentId)
    {
        // parentId is compared as text with ParentId.ToString(), so an int ParentId of 32 matches
        // "32" but not " 32" or "032". A null or unknown parent simply yields an empty list.
        var result = new List<DataRow>();
        if (moduleTables == null || !moduleTables.ContainsKey(TableRegions) || moduleTables[TableRegions] == null)
            return result;

        var dt = moduleTables[TableRegions];
        foreach (DataRow row in dt.Rows)
        {
            // Three conditions must hold: the parent matches, Level is exactly KABUPATEN_KOTA, and
            // the row is active. The parent's own IsActive is not checked, so passing the Id of a
            // province removed with DeleteRegion still lists its children.
            if (row["ParentId"] != DBNull.Value &&
                row["ParentId"].ToString() == parentId &&
                row["Level"] != DBNull.Value && row["Level"].ToString() == "KABUPATEN_KOTA" &&
                row["IsActive"] != DBNull.Value && Convert.ToBoolean(row["IsActive"]))
            {
                // After the loop, rows are grouped by ParentId text and trimmed Name, compared
                // case-sensitively, and groups with a blank name are dropped. Each group keeps the
                // row with a numeric Code first, then the lowest Id converted to int, and the
                // survivors are sorted by Name. For example, "Kabupaten Bandung" with Code KAB-BDG
                // and Id 40 and with Code 3204 and Id 90, both under one parent, return only Id
                // 90.
                result.Add(row);
            }
        }
        // Deduplicate by trimmed name + parent id, keep oldest row (numeric code / lowest Id)
        return result
            .GroupBy(r => (r["ParentId"]?.ToString() ?? "", r["Name"]?.ToString()?.Trim() ?? ""))
            .Where(g => !string.IsNullOrWhiteSpace(g.Key.Item2))
            .Select(g => g.OrderByDescending(r =>
                    int.TryParse(r["Code"]?.ToString(), out _)) // prefer numeric codes
                .ThenBy(r => Convert.ToInt32(r["Id"]))
                .First())
            .OrderBy(r => r["Name"]?.ToString())
            .ToList();
    }

    /// <summary>
    /// Updates a region's Code and Name by Id. Returns true if found and updated.
    /// </summary>
    public static bool UpdateRegion(Dictionary<string, DataTable> moduleTables,
        string regionId, string code, string name)
    {
        // Returns false without changing anything when the table is missing or null, or when the
        // Id is blank.
        if (moduleTables == null || !moduleTables.ContainsKey(TableRegions) || moduleTables[TableRegions] == null)
            return false;
        if (string.IsNullOrWhiteSpace(regionId))
            return false;

        var dt = moduleTables[TableRegions];
        foreach (DataRow row in dt.Rows)
        {
            // Ids are matched as text, so "7" finds the row whose Id is 7, and the first match
            // wins. Inactive rows are updated as well. Level, ParentId and IsActive keep their
            // values.
            if (row["Id"] != DBNull.Value && row["Id"].ToString() == regionId)
            {
                // A null code or name clears the field to an empty string rather than keeping the
                // old value. A KABUPATEN_KOTA row whose Name ends up blank is then left out by
                // GetKabupatenKota.
                row["Code"] = code?.Trim() ?? "";
                row["Name"] = name?.Trim() ?? "";
                return true;
            }
        }
        // False means no row has that Id as text. Nothing is added.
        return false;
    }

    /// <summary>
    /// Soft-deletes a region by setting IsActive = false. Returns true if found.
    /// </summary>
    public static bool DeleteRegion(Dictionary<string, DataTable> moduleTables, string regionId)
    {
        if (moduleTables == null || !moduleTables.ContainsKey(TableRegions) || moduleTables[TableRegions] == null)
            return false;
        if (string.IsNullOrWhiteSpace(regionId))
            return false;

        var dt = moduleTables[TableRegions];
        foreach (DataRow row in dt.Rows)
        {
            if (row["Id"] != DBNull.Value && row["Id"].ToString() == regionId)
            {
                // Only the flag changes, so the row keeps its Id and its children keep pointing at
                // it. GetRegions still returns the row, while GetProvinsi and GetKabupatenKota
                // skip it. Calling this again with the same Id returns true again.
                row["IsActive"] = false;
                return true;
            }
        }
        return false;
    }

    // ===================================================================
    // SEED DATA
    // ===================================================================

    /// <summary>
    /// Deduplicates active REGIONS rows that collide after trimming Name + Level.
    /// For each (Name|Level) group with more than one active row:
    ///   - Keep the oldest numeric-code row (prefer numeric Code; fall back to lowest Id).
    ///   - Mark the other rows IsActive = false.
    ///   - For PROVINSI losers, reassign any KABUPATEN_KOTA ParentId to the keep row.
    /// Then deduplicates active KABUPATEN_KOTA rows by trimmed Name within the same parent.
    /// </summary>
    public static void NormalizeRegions(Dictionary<string, DataTable> moduleTables)
    {
        // Works directly on the table without calling EnsureSchema. A missing key or a null value
        // ends the call with no change.
        if (moduleTables == null || !moduleTables.ContainsKey(TableRegions))
            return;
        if (!(moduleTables[TableRegions] is DataTable dt))
            return;

        // --- Dedupe by trimmed Level|Name ---
        foreach (var grp in dt.AsEnumerable()
            .Where(r => r["IsActive"] != DBNull.Value && Convert.ToBoolean(r["IsActive"]))
            .GroupBy(r => (r["Level"]?.ToString()?.Trim() ?? "",
                            r["Name"]?.ToString()?.Trim() ?? ""))
            .Where(g => !string.IsNullOrWhiteSpace(g.Key.Item2) && g.Count() > 1))
        {
            // The groups come from active rows keyed by trimmed Level and trimmed Name, compared
            // case-sensitively. Only groups with a non-blank name and at least two rows get here.
            // Rows whose Code parses as an int sort first, and ties go to the lowest Id: for "Jawa
            // Barat" rows with Codes JABAR (Id 1) and 32 (Id 6), the kept row is Id 6. The key
            // leaves out ParentId, so same-named KABUPATEN_KOTA rows under different provinces
            // also share a group.
            var keep = grp.OrderByDescending(r => int.TryParse(r["Code"]?.ToString(), out _))
                          .ThenBy(r => r["Id"])
                          .First();
            // The kept Id is read once, so each loser's children can be pointed at it below.
            int keepId = Convert.ToInt32(keep["Id"]);

            // ToList copies the losers before any row changes. GroupBy read every row into its
            // groups when the loop started, so clearing IsActive or changing ParentId inside the
            // loop does not change which rows belong to the current or later groups.
            foreach (var dup in grp.Where(r => r != keep).ToList())
            {
                int dupId = Convert.ToInt32(dup["Id"]);

                // Reassign KABUPATEN_KOTA beneath a PROVINSI loser to the keep row
                if (grp.Key.Item1 == "PROVINSI")
                {
                    // For a PROVINSI loser, every row in the table is scanned, active or not and
                    // of any Level. Any ParentId equal to the loser's Id is moved to the kept row.
                    // In the example above, children with ParentId 1 end up with ParentId 6, so
                    // GetKabupatenKota("6") lists them alongside the numeric-coded children.
                    foreach (DataRow child in dt.Rows)
                    {
                        if (child["ParentId"] != DBNull.Value &&
                            Convert.ToInt32(child["ParentId"]) == dupId)
                        {
                            child["ParentId"] = keepId;
                        }
                    }
                }

                // Losers are only deactivated, never deleted, so their Ids stay valid for anything
                // that still references them.
                dup["IsActive"] = false;
            }
        }

        // --- Dedupe KABUPATEN_KOTA by trimmed Name|ParentId ---
        foreach (var grp in dt.AsEnumerable()
            .Where(r => r["IsActive"] != DBNull.Value && Convert.ToBoolean(r["IsActive"])
                        && r["Level"]?.ToString() == "KABUPATEN_KOTA")
            .GroupBy(r => (r["ParentId"]?.ToString() ?? "",
                            r["Name"]?.ToString()?.Trim() ?? ""))
            .Where(g => !string.IsNullOrWhiteSpace(g.Key.Item2) && g.Count() > 1))
        {
            // This pass runs after the first has finished, so it sees the reassigned ParentIds and
            // skips rows already deactivated. It takes active rows whose untrimmed Level is
            // exactly KABUPATEN_KOTA and groups them by ParentId text and trimmed Name. Each group
            // keeps the same winner as in the first pass: numeric Code first, then the lowest Id.
            var keep = grp.OrderByDescending(r => int.TryParse(r["Code"]?.ToString(), out _))
                          .ThenBy(r => r["Id"])
                          .First();
            // Losers in this pass are only deactivated; no ParentId is reassigned at this level.
            foreach (var dup in grp.Where(r => r != keep).ToList())
                dup["IsActive"] = false;
        }
    }

    /// <summary>
    /// Inserts placeholder regions used by acceptance evidence tests:
    ///   PROVINSI: "JABAR" (Jawa Barat)
    ///   KABUPATEN_KOTA: "KAB-BDG", "KAB-BOGOR", "KOTA-BDG", "KOTA-BEKASI"
    /// Safe to call multiple times.
    /// </summary>
    public static void SeedTestRegions(Dictionary<string, DataTable> moduleTables)
    {
        // Unlike the Add helpers, this neither creates REGIONS nor throws. A null dictionary, a
        // missing key or a null table ends the call silently.
        if (moduleTables == null)
            return;
        if (!moduleTables.ContainsKey(TableRegions))
            return;
        if (!(moduleTables[TableRegions] is DataTable dt))
            return;

        // Passing 0 as the parent makes the helper store DBNull, so JABAR becomes a root row. If
        // any row already has Code JABAR, ignoring case, its Id is returned instead, which is why
        // repeated calls add nothing.
        int provinsiId = AddRegionIfNotExists(dt, 0, "JABAR", "Jawa Barat", "PROVINSI");

        // All four children get the province Id returned above. A child whose code already exists
        // keeps its current parent and name, because the lookup returns before writing anything.
        AddRegionIfNotExists(dt, provinsiId, "KAB-BDG", "Kabupaten Bandung", "KABUPATEN_KOTA");
        AddRegionIfNotExists(dt, provinsiId, "KAB-BOGOR", "Kabupaten Bogor", "KABUPATEN_KOTA");
        AddRegionIfNotExists(dt, provinsiId, "KOTA-BDG", "Kota Bandung", "KABUPATEN_KOTA");
        AddRegionIfNotExists(dt, provinsiId, "KOTA-BEKASI", "Kota Bekasi", "KABUPATEN_KOTA");
    }

    /// <summary>
    /// Get-or-create keyed only on Code, compared ignoring case and regardless of Level or
    /// IsActive. An inactive row with the same code is returned as it is and is not reactivated. A
    /// parentId of zero or below means no parent, and a null table returns 0.
    /// </summary>
    private static int AddRegionIfNotExists(DataTable dt, int parentId,
        string code, string name, string level)
    {
        if (dt == null) return 0;

        // Check if code already exists
        foreach (DataRow row in dt.Rows)
        {
            if (row["Code"] != DBNull.Value &&
                row["Code"].ToString().Equals(code, StringComparison.OrdinalIgnoreCase))
                return Convert.ToInt32(row["Id"]);
        }

        var newRow = dt.NewRow();
        if (parentId > 0) newRow["ParentId"] = parentId;
        else newRow["ParentId"] = DBNull.Value;
        newRow["Code"] = code;
        newRow["Name"] = name;
        newRow["Level"] = level;
        newRow["IsActive"] = true;
        dt.Rows.Add(newRow);

        // This reads the Id the auto-increment column generated, which SeedTestRegions then uses
        // as the parent for the next rows.
        return Convert.ToInt32(newRow["Id"]);
    }

    /// <summary>
    /// Inserts Indonesia region seeds (38 provinsi and their kabupaten/kota)
    /// into local offline datastore if not already present.
    /// Safe to call multiple times.
    /// </summary>
    public static void EnsureOfflineRegions(Dictionary<string, DataTable> moduleTables)
    {
        // A null dictionary returns silently. A missing or null REGIONS slot is filled by
        // EnsureRegions alone, so the other six tables are not created here.
        if (moduleTables == null) return;
        if (!moduleTables.ContainsKey(TableRegions) || moduleTables[TableRegions] == null)
            EnsureRegions(moduleTables);

        var dt = moduleTables[TableRegions];
        if (dt == null) return;

        // Maps each code given to AddP to the Id of the row found or created for it, with keys
        // compared ignoring case. The kabupaten/kota calls below read their parent Id from this
        // map, so every province must be added before any of its children.
        var provinceMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        // Local helper that captures dt and provinceMap. When the code already exists, it records
        // that row's Id even if the row has another name, another level or is inactive.
        int AddP(string code, string name)
        {
            int id = GetOrCreateRegion(dt, null, code, name, "PROVINSI");
            provinceMap[code] = id;
            return id;
        }
        // 38 provinces are registered, each by a numeric text code. Because GetOrCreateRegion
        // matches on Code, a second run finds every one of them and adds nothing.
        AddP("11", "Aceh"); AddP("12", "Sumatera Utara"); AddP("13", "Sumatera Barat"); AddP("14", "Riau");
        AddP("15", "Jambi"); AddP("16", "Sumatera Selatan"); AddP("17", "Bengkulu"); AddP("18", "Lampung");
        AddP("19", "Kepulauan Bangka Belitung"); AddP("21", "Kepulauan Riau"); AddP("31", "Daerah Khusus Ibukota Jakarta");
        AddP("32", "Jawa Barat"); AddP("33", "Jawa Tengah"); AddP("34", "Daerah Istimewa Yogyakarta"); AddP("35", "Jawa Timur");
        AddP("36", "Banten"); AddP("51", "Bali"); AddP("52", "Nusa Tenggara Barat"); AddP("53", "Nusa Tenggara Timur");
        AddP("61", "Kalimantan Barat"); AddP("62", "Kalimantan Tengah"); AddP("63", "Kalimantan Selatan");
        AddP("64", "Kalimantan Timur"); AddP("65", "Kalimantan Utara"); AddP("71", "Sulawesi Utara"); AddP("72", "Sulawesi Tengah");
        AddP("73", "Sulawesi Selatan"); AddP("74", "Sulawesi Tenggara"); AddP("75", "Gorontalo"); AddP("76", "Sulawesi Barat");
        AddP("81", "Maluku"); AddP("82", "Maluku Utara"); AddP("91", "Papua"); AddP("92", "Papua Barat"); AddP("93", "Papua Selatan");
        AddP("94", "Papua Tengah"); AddP("95", "Papua Pegunungan"); AddP("96", "Papua Barat Daya");

        // Each child is looked up by its own code first, so an existing row keeps its current
        // parent and name. Only codes not yet present are inserted, under the mapped province Id.
        // A provinceMap lookup throws KeyNotFoundException for a key that AddP never added.
        GetOrCreateRegion(dt, provinceMap["11"], "1101", "Kabupaten Aceh Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1102", "Kabupaten Aceh Tenggara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1103", "Kabupaten Aceh Timur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1104", "Kabupaten Aceh Tengah", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1105", "Kabupaten Aceh Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1106", "Kabupaten Aceh Besar", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1107", "Kabupaten Pidie", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1108", "Kabupaten Aceh Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1109", "Kabupaten Simeulue", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1110", "Kabupaten Aceh Singkil", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1111", "Kabupaten Bireuen", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1112", "Kabupaten Aceh Barat Daya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1113", "Kabupaten Gayo Lues", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1114", "Kabupaten Aceh Jaya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1115", "Kabupaten Nagan Raya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1116", "Kabupaten Aceh Tamiang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1117", "Kabupaten Bener Meriah", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1118", "Kabupaten Pidie Jaya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1171", "Kota Banda Aceh", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1172", "Kota Sabang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1173", "Kota Lhokseumawe", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1174", "Kota Langsa", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["11"], "1175", "Kota Subulussalam", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1201", "Kabupaten Tapanuli Tengah", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1202", "Kabupaten Tapanuli Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1203", "Kabupaten Tapanuli Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1204", "Kabupaten Nias", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1205", "Kabupaten Langkat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1206", "Kabupaten Karo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1207", "Kabupaten Deli Serdang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1208", "Kabupaten Simalungun", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1209", "Kabupaten Asahan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1210", "Kabupaten Labuhanbatu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1211", "Kabupaten Dairi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1212", "Kabupaten Toba", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1213", "Kabupaten Mandailing Natal", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1214", "Kabupaten Nias Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1215", "Kabupaten Pakpak Bharat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1216", "Kabupaten Humbang Hasundutan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1217", "Kabupaten Samosir", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1218", "Kabupaten Serdang Bedagai", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1219", "Kabupaten Batu Bara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1220", "Kabupaten Padang Lawas Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1221", "Kabupaten Padang Lawas", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1222", "Kabupaten Labuhanbatu Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1223", "Kabupaten Labuhanbatu Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1224", "Kabupaten Nias Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1225", "Kabupaten Nias Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1271", "Kota Medan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1272", "Kota Pematangsiantar", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1273", "Kota Sibolga", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1274", "Kota Tanjungbalai", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1275", "Kota Binjai", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1276", "Kota Tebing Tinggi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1277", "Kota Padangsidimpuan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["12"], "1278", "Kota Gunungsitoli", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1301", "Kabupaten Pesisir Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1302", "Kabupaten Solok", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1303", "Kabupaten Sijunjung", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1304", "Kabupaten Tanah Datar", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1305", "Kabupaten Padang Pariaman", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1306", "Kabupaten Agam", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1307", "Kabupaten Lima Puluh Kota", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1308", "Kabupaten Pasaman", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1309", "Kabupaten Kepulauan Mentawai", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1310", "Kabupaten Dharmasraya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1311", "Kabupaten Solok Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1312", "Kabupaten Pasaman Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1371", "Kota Padang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1372", "Kota Solok", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1373", "Kota Sawahlunto", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1374", "Kota Padang Panjang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1375", "Kota Bukittinggi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1376", "Kota Payakumbuh", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["13"], "1377", "Kota Pariaman", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["14"], "1401", "Kabupaten Kampar", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["14"], "1402", "Kabupaten Indragiri Hulu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["14"], "1403", "Kabupaten Bengkalis", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["14"], "1404", "Kabupaten Indragiri Hilir", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["14"], "1405", "Kabupaten Pelalawan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["14"], "1406", "Kabupaten Rokan Hulu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["14"], "1407", "Kabupaten Rokan Hilir", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["14"], "1408", "Kabupaten Siak", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["14"], "1409", "Kabupaten Kuantan Singingi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["14"], "1410", "Kabupaten Kepulauan Meranti", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["14"], "1471", "Kota Pekanbaru", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["14"], "1472", "Kota Dumai", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["15"], "1501", "Kabupaten Kerinci", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["15"], "1502", "Kabupaten Merangin", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["15"], "1503", "Kabupaten Sarolangun", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["15"], "1504", "Kabupaten Batanghari", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["15"], "1505", "Kabupaten Muaro Jambi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["15"], "1506", "Kabupaten Tanjung Jabung Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["15"], "1507", "Kabupaten Tanjung Jabung Timur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["15"], "1508", "Kabupaten Bungo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["15"], "1509", "Kabupaten Tebo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["15"], "1571", "Kota Jambi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["15"], "1572", "Kota Sungai Penuh", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["16"], "1601", "Kabupaten Ogan Komering Ulu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["16"], "1602", "Kabupaten Ogan Komering Ilir", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["16"], "1603", "Kabupaten Muara Enim", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["16"], "1604", "Kabupaten Lahat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["16"], "1605", "Kabupaten Musi Rawas", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["16"], "1606", "Kabupaten Musi Banyuasin", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["16"], "1607", "Kabupaten Banyuasin", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["16"], "1608", "Kabupaten Ogan Komering Ulu Timur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["16"], "1609", "Kabupaten Ogan Komering Ulu Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["16"], "1610", "Kabupaten Ogan Ilir", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["16"], "1611", "Kabupaten Empat Lawang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["16"], "1612", "Kabupaten Penukal Abab Lematang Ilir", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["16"], "1613", "Kabupaten Musi Rawas Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["16"], "1671", "Kota Palembang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["16"], "1672", "Kota Pagar Alam", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["16"], "1673", "Kota Lubuk Linggau", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["16"], "1674", "Kota Prabumulih", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["17"], "1701", "Kabupaten Bengkulu Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["17"], "1702", "Kabupaten Rejang Lebong", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["17"], "1703", "Kabupaten Bengkulu Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["17"], "1704", "Kabupaten Kaur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["17"], "1705", "Kabupaten Seluma", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["17"], "1706", "Kabupaten Mukomuko", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["17"], "1707", "Kabupaten Lebong", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["17"], "1708", "Kabupaten Kepahiang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["17"], "1709", "Kabupaten Bengkulu Tengah", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["17"], "1771", "Kota Bengkulu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["18"], "1801", "Kabupaten Lampung Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["18"], "1802", "Kabupaten Lampung Tengah", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["18"], "1803", "Kabupaten Lampung Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["18"], "1804", "Kabupaten Lampung Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["18"], "1805", "Kabupaten Tulang Bawang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["18"], "1806", "Kabupaten Tanggamus", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["18"], "1807", "Kabupaten Lampung Timur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["18"], "1808", "Kabupaten Way Kanan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["18"], "1809", "Kabupaten Pesawaran", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["18"], "1810", "Kabupaten Pringsewu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["18"], "1811", "Kabupaten Mesuji", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["18"], "1812", "Kabupaten Tulang Bawang Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["18"], "1813", "Kabupaten Pesisir Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["18"], "1871", "Kota Bandar Lampung", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["18"], "1872", "Kota Metro", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["19"], "1901", "Kabupaten Bangka", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["19"], "1902", "Kabupaten Belitung", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["19"], "1903", "Kabupaten Bangka Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["19"], "1904", "Kabupaten Bangka Tengah", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["19"], "1905", "Kabupaten Bangka Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["19"], "1906", "Kabupaten Belitung Timur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["19"], "1971", "Kota Pangkal Pinang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["21"], "2101", "Kabupaten Bintan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["21"], "2102", "Kabupaten Karimun", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["21"], "2103", "Kabupaten Natuna", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["21"], "2104", "Kabupaten Lingga", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["21"], "2105", "Kabupaten Kepulauan Anambas", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["21"], "2171", "Kota Batam", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["21"], "2172", "Kota Tanjung Pinang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["31"], "3101", "Kabupaten Administrasi Kepulauan Seribu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["31"], "3171", "Kota Administrasi Jakarta Pusat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["31"], "3172", "Kota Administrasi Jakarta Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["31"], "3173", "Kota Administrasi Jakarta Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["31"], "3174", "Kota Administrasi Jakarta Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["31"], "3175", "Kota Administrasi Jakarta Timur", "KABUPATEN_KOTA");
        // Kabupaten Bandung, Kabupaten Bogor, Kota Bandung and Kota Bekasi in this block share
        // their names with the test seeds added under JABAR. Once NormalizeRegions runs after both
        // seeders, the numeric-coded rows here win, and the test rows are deactivated.
        GetOrCreateRegion(dt, provinceMap["32"], "3201", "Kabupaten Bogor", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3202", "Kabupaten Sukabumi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3203", "Kabupaten Cianjur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3204", "Kabupaten Bandung", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3205", "Kabupaten Garut", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3206", "Kabupaten Tasikmalaya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3207", "Kabupaten Ciamis", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3208", "Kabupaten Kuningan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3209", "Kabupaten Cirebon", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3210", "Kabupaten Majalengka", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3211", "Kabupaten Sumedang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3212", "Kabupaten Indramayu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3213", "Kabupaten Subang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3214", "Kabupaten Purwakarta", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3215", "Kabupaten Karawang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3216", "Kabupaten Bekasi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3217", "Kabupaten Bandung Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3218", "Kabupaten Pangandaran", "KABUPATEN_KOTA");
        // Kota entries sit under the same province as the Kabupaten entries, but names such as
        // Kabupaten Bogor and Kota Bogor differ, so the name-based de-duplication keeps both.
        GetOrCreateRegion(dt, provinceMap["32"], "3271", "Kota Bogor", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3272", "Kota Sukabumi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3273", "Kota Bandung", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3274", "Kota Cirebon", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3275", "Kota Bekasi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3276", "Kota Depok", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3277", "Kota Cimahi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3278", "Kota Tasikmalaya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["32"], "3279", "Kota Banjar", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3301", "Kabupaten Cilacap", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3302", "Kabupaten Banyumas", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3303", "Kabupaten Purbalingga", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3304", "Kabupaten Banjarnegara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3305", "Kabupaten Kebumen", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3306", "Kabupaten Purworejo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3307", "Kabupaten Wonosobo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3308", "Kabupaten Magelang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3309", "Kabupaten Boyolali", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3310", "Kabupaten Klaten", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3311", "Kabupaten Sukoharjo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3312", "Kabupaten Wonogiri", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3313", "Kabupaten Karanganyar", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3314", "Kabupaten Sragen", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3315", "Kabupaten Grobogan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3316", "Kabupaten Blora", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3317", "Kabupaten Rembang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3318", "Kabupaten Pati", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3319", "Kabupaten Kudus", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3320", "Kabupaten Jepara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3321", "Kabupaten Demak", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3322", "Kabupaten Semarang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3323", "Kabupaten Temanggung", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3324", "Kabupaten Kendal", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3325", "Kabupaten Batang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3326", "Kabupaten Pekalongan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3327", "Kabupaten Pemalang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3328", "Kabupaten Tegal", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3329", "Kabupaten Brebes", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3371", "Kota Magelang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3372", "Kota Surakarta", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3373", "Kota Salatiga", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3374", "Kota Semarang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3375", "Kota Pekalongan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["33"], "3376", "Kota Tegal", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["34"], "3401", "Kabupaten Kulon Progo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["34"], "3402", "Kabupaten Bantul", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["34"], "3403", "Kabupaten Gunungkidul", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["34"], "3404", "Kabupaten Sleman", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["34"], "3471", "Kota Yogyakarta", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3501", "Kabupaten Pacitan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3502", "Kabupaten Ponorogo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3503", "Kabupaten Trenggalek", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3504", "Kabupaten Tulungagung", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3505", "Kabupaten Blitar", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3506", "Kabupaten Kediri", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3507", "Kabupaten Malang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3508", "Kabupaten Lumajang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3509", "Kabupaten Jember", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3510", "Kabupaten Banyuwangi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3511", "Kabupaten Bondowoso", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3512", "Kabupaten Situbondo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3513", "Kabupaten Probolinggo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3514", "Kabupaten Pasuruan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3515", "Kabupaten Sidoarjo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3516", "Kabupaten Mojokerto", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3517", "Kabupaten Jombang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3518", "Kabupaten Nganjuk", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3519", "Kabupaten Madiun", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3520", "Kabupaten Magetan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3521", "Kabupaten Ngawi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3522", "Kabupaten Bojonegoro", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3523", "Kabupaten Tuban", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3524", "Kabupaten Lamongan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3525", "Kabupaten Gresik", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3526", "Kabupaten Bangkalan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3527", "Kabupaten Sampang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3528", "Kabupaten Pamekasan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3529", "Kabupaten Sumenep", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3571", "Kota Kediri", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3572", "Kota Blitar", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3573", "Kota Malang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3574", "Kota Probolinggo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3575", "Kota Pasuruan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3576", "Kota Mojokerto", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3577", "Kota Madiun", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3578", "Kota Surabaya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["35"], "3579", "Kota Batu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["36"], "3601", "Kabupaten Pandeglang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["36"], "3602", "Kabupaten Lebak", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["36"], "3603", "Kabupaten Tangerang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["36"], "3604", "Kabupaten Serang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["36"], "3671", "Kota Tangerang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["36"], "3672", "Kota Cilegon", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["36"], "3673", "Kota Serang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["36"], "3674", "Kota Tangerang Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["51"], "5101", "Kabupaten Jembrana", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["51"], "5102", "Kabupaten Tabanan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["51"], "5103", "Kabupaten Badung", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["51"], "5104", "Kabupaten Gianyar", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["51"], "5105", "Kabupaten Klungkung", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["51"], "5106", "Kabupaten Bangli", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["51"], "5107", "Kabupaten Karangasem", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["51"], "5108", "Kabupaten Buleleng", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["51"], "5171", "Kota Denpasar", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["52"], "5201", "Kabupaten Lombok Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["52"], "5202", "Kabupaten Lombok Tengah", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["52"], "5203", "Kabupaten Lombok Timur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["52"], "5204", "Kabupaten Sumbawa", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["52"], "5205", "Kabupaten Dompu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["52"], "5206", "Kabupaten Bima", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["52"], "5207", "Kabupaten Sumbawa Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["52"], "5208", "Kabupaten Lombok Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["52"], "5271", "Kota Mataram", "KABUPATEN_KOTA");
        // Kota Bima and Kabupaten Bima differ by prefix, so NormalizeRegions treats them as
        // separate regions even though both sit under the same province.
        GetOrCreateRegion(dt, provinceMap["52"], "5272", "Kota Bima", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5301", "Kabupaten Kupang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5302", "Kabupaten Timor Tengah Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5303", "Kabupaten Timor Tengah Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5304", "Kabupaten Belu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5305", "Kabupaten Alor", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5306", "Kabupaten Flores Timur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5307", "Kabupaten Sikka", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5308", "Kabupaten Ende", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5309", "Kabupaten Ngada", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5310", "Kabupaten Manggarai", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5311", "Kabupaten Sumba Timur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5312", "Kabupaten Sumba Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5313", "Kabupaten Lembata", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5314", "Kabupaten Rote Ndao", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5315", "Kabupaten Manggarai Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5316", "Kabupaten Nagekeo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5317", "Kabupaten Sumba Tengah", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5318", "Kabupaten Sumba Barat Daya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5319", "Kabupaten Manggarai Timur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5320", "Kabupaten Sabu Raijua", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5321", "Kabupaten Malaka", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["53"], "5371", "Kota Kupang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["61"], "6101", "Kabupaten Sambas", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["61"], "6102", "Kabupaten Mempawah", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["61"], "6103", "Kabupaten Sanggau", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["61"], "6104", "Kabupaten Ketapang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["61"], "6105", "Kabupaten Sintang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["61"], "6106", "Kabupaten Kapuas Hulu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["61"], "6107", "Kabupaten Bengkayang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["61"], "6108", "Kabupaten Landak", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["61"], "6109", "Kabupaten Sekadau", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["61"], "6110", "Kabupaten Melawi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["61"], "6111", "Kabupaten Kayong Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["61"], "6112", "Kabupaten Kubu Raya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["61"], "6171", "Kota Pontianak", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["61"], "6172", "Kota Singkawang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["62"], "6201", "Kabupaten Kotawaringin Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["62"], "6202", "Kabupaten Kotawaringin Timur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["62"], "6203", "Kabupaten Kapuas", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["62"], "6204", "Kabupaten Barito Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["62"], "6205", "Kabupaten Barito Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["62"], "6206", "Kabupaten Katingan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["62"], "6207", "Kabupaten Seruyan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["62"], "6208", "Kabupaten Sukamara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["62"], "6209", "Kabupaten Lamandau", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["62"], "6210", "Kabupaten Gunung Mas", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["62"], "6211", "Kabupaten Pulang Pisau", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["62"], "6212", "Kabupaten Murung Raya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["62"], "6213", "Kabupaten Barito Timur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["62"], "6271", "Kota Palangkaraya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["63"], "6301", "Kabupaten Tanah Laut", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["63"], "6302", "Kabupaten Kotabaru", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["63"], "6303", "Kabupaten Banjar", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["63"], "6304", "Kabupaten Barito Kuala", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["63"], "6305", "Kabupaten Tapin", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["63"], "6306", "Kabupaten Hulu Sungai Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["63"], "6307", "Kabupaten Hulu Sungai Tengah", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["63"], "6308", "Kabupaten Hulu Sungai Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["63"], "6309", "Kabupaten Tabalong", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["63"], "6310", "Kabupaten Tanah Bumbu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["63"], "6311", "Kabupaten Balangan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["63"], "6371", "Kota Banjarmasin", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["63"], "6372", "Kota Banjarbaru", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["64"], "6401", "Kabupaten Paser", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["64"], "6402", "Kabupaten Kutai Kartanegara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["64"], "6403", "Kabupaten Berau", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["64"], "6407", "Kabupaten Kutai Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["64"], "6408", "Kabupaten Kutai Timur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["64"], "6409", "Kabupaten Penajam Paser Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["64"], "6411", "Kabupaten Mahakam Ulu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["64"], "6471", "Kota Balikpapan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["64"], "6472", "Kota Samarinda", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["64"], "6474", "Kota Bontang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["65"], "6501", "Kabupaten Bulungan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["65"], "6502", "Kabupaten Malinau", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["65"], "6503", "Kabupaten Nunukan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["65"], "6504", "Kabupaten Tana Tidung", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["65"], "6571", "Kota Tarakan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["71"], "7101", "Kabupaten Bolaang Mongondow", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["71"], "7102", "Kabupaten Minahasa", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["71"], "7103", "Kabupaten Kepulauan Sangihe", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["71"], "7104", "Kabupaten Kepulauan Talaud", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["71"], "7105", "Kabupaten Minahasa Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["71"], "7106", "Kabupaten Minahasa Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["71"], "7107", "Kabupaten Minahasa Tenggara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["71"], "7108", "Kabupaten Bolaang Mongondow Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["71"], "7109", "Kabupaten Kepulauan Siau Tagulandang Biaro", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["71"], "7110", "Kabupaten Bolaang Mongondow Timur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["71"], "7111", "Kabupaten Bolaang Mongondow Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["71"], "7171", "Kota Manado", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["71"], "7172", "Kota Bitung", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["71"], "7173", "Kota Tomohon", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["71"], "7174", "Kota Kotamobagu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["72"], "7201", "Kabupaten Banggai", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["72"], "7202", "Kabupaten Poso", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["72"], "7203", "Kabupaten Donggala", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["72"], "7204", "Kabupaten Toli-Toli", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["72"], "7205", "Kabupaten Buol", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["72"], "7206", "Kabupaten Morowali", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["72"], "7207", "Kabupaten Banggai Kepulauan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["72"], "7208", "Kabupaten Parigi Moutong", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["72"], "7209", "Kabupaten Tojo Una Una", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["72"], "7210", "Kabupaten Sigi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["72"], "7211", "Kabupaten Banggai Laut", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["72"], "7212", "Kabupaten Morowali Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["72"], "7271", "Kota Palu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7301", "Kabupaten Kepulauan Selayar", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7302", "Kabupaten Bulukumba", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7303", "Kabupaten Bantaeng", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7304", "Kabupaten Jeneponto", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7305", "Kabupaten Takalar", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7306", "Kabupaten Gowa", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7307", "Kabupaten Sinjai", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7308", "Kabupaten Bone", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7309", "Kabupaten Maros", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7310", "Kabupaten Pangkajene dan Kepulauan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7311", "Kabupaten Barru", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7312", "Kabupaten Soppeng", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7313", "Kabupaten Wajo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7314", "Kabupaten Sidenreng Rappang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7315", "Kabupaten Pinrang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7316", "Kabupaten Enrekang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7317", "Kabupaten Luwu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7318", "Kabupaten Tana Toraja", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7322", "Kabupaten Luwu Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7324", "Kabupaten Luwu Timur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7326", "Kabupaten Toraja Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7371", "Kota Makassar", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7372", "Kota Parepare", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["73"], "7373", "Kota Palopo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["74"], "7401", "Kabupaten Kolaka", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["74"], "7402", "Kabupaten Konawe", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["74"], "7403", "Kabupaten Muna", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["74"], "7404", "Kabupaten Buton", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["74"], "7405", "Kabupaten Konawe Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["74"], "7406", "Kabupaten Bombana", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["74"], "7407", "Kabupaten Wakatobi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["74"], "7408", "Kabupaten Kolaka Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["74"], "7409", "Kabupaten Konawe Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["74"], "7410", "Kabupaten Buton Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["74"], "7411", "Kabupaten Kolaka Timur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["74"], "7412", "Kabupaten Konawe Kepulauan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["74"], "7413", "Kabupaten Muna Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["74"], "7414", "Kabupaten Buton Tengah", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["74"], "7415", "Kabupaten Buton Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["74"], "7471", "Kota Kendari", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["74"], "7472", "Kota Bau Bau", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["75"], "7501", "Kabupaten Gorontalo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["75"], "7502", "Kabupaten Boalemo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["75"], "7503", "Kabupaten Bone Bolango", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["75"], "7504", "Kabupaten Pohuwato", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["75"], "7505", "Kabupaten Gorontalo Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["75"], "7571", "Kota Gorontalo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["76"], "7601", "Kabupaten Pasangkayu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["76"], "7602", "Kabupaten Mamuju", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["76"], "7603", "Kabupaten Mamasa", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["76"], "7604", "Kabupaten Polewali Mandar", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["76"], "7605", "Kabupaten Majene", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["76"], "7606", "Kabupaten Mamuju Tengah", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["81"], "8101", "Kabupaten Maluku Tengah", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["81"], "8102", "Kabupaten Maluku Tenggara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["81"], "8103", "Kabupaten Kepulauan Tanimbar", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["81"], "8104", "Kabupaten Buru", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["81"], "8105", "Kabupaten Seram Bagian Timur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["81"], "8106", "Kabupaten Seram Bagian Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["81"], "8107", "Kabupaten Kepulauan Aru", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["81"], "8108", "Kabupaten Maluku Barat Daya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["81"], "8109", "Kabupaten Buru Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["81"], "8171", "Kota Ambon", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["81"], "8172", "Kota Tual", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["82"], "8201", "Kabupaten Halmahera Barat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["82"], "8202", "Kabupaten Halmahera Tengah", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["82"], "8203", "Kabupaten Halmahera Utara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["82"], "8204", "Kabupaten Halmahera Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["82"], "8205", "Kabupaten Kepulauan Sula", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["82"], "8206", "Kabupaten Halmahera Timur", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["82"], "8207", "Kabupaten Pulau Morotai", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["82"], "8208", "Kabupaten Pulau Taliabu", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["82"], "8271", "Kota Ternate", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["82"], "8272", "Kota Tidore Kepulauan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["91"], "9103", "Kabupaten Jayapura", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["91"], "9105", "Kabupaten Kepulauan Yapen", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["91"], "9106", "Kabupaten Biak Numfor", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["91"], "9110", "Kabupaten Sarmi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["91"], "9111", "Kabupaten Keerom", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["91"], "9115", "Kabupaten Waropen", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["91"], "9119", "Kabupaten Supiori", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["91"], "9120", "Kabupaten Mamberamo Raya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["91"], "9171", "Kota Jayapura", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["92"], "9202", "Kabupaten Manokwari", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["92"], "9203", "Kabupaten Fak Fak", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["92"], "9206", "Kabupaten Teluk Bintuni", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["92"], "9207", "Kabupaten Teluk Wondama", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["92"], "9208", "Kabupaten Kaimana", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["92"], "9211", "Kabupaten Manokwari Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["92"], "9212", "Kabupaten Pegunungan Arfak", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["93"], "9301", "Kabupaten Merauke", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["93"], "9302", "Kabupaten Boven Digoel", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["93"], "9303", "Kabupaten Mappi", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["93"], "9304", "Kabupaten Asmat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["94"], "9401", "Kabupaten Nabire", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["94"], "9402", "Kabupaten Puncak Jaya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["94"], "9403", "Kabupaten Paniai", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["94"], "9404", "Kabupaten Mimika", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["94"], "9405", "Kabupaten Puncak", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["94"], "9406", "Kabupaten Dogiyai", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["94"], "9407", "Kabupaten Intan Jaya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["94"], "9408", "Kabupaten Deiyai", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["95"], "9501", "Kabupaten Jayawijaya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["95"], "9502", "Kabupaten Pegunungan Bintang", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["95"], "9503", "Kabupaten Yahukimo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["95"], "9504", "Kabupaten Tolikara", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["95"], "9505", "Kabupaten Mamberamo Tengah", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["95"], "9506", "Kabupaten Yalimo", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["95"], "9507", "Kabupaten Lanny Jaya", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["95"], "9508", "Kabupaten Nduga", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["96"], "9601", "Kabupaten Sorong", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["96"], "9602", "Kabupaten Sorong Selatan", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["96"], "9603", "Kabupaten Raja Ampat", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["96"], "9604", "Kabupaten Tambrauw", "KABUPATEN_KOTA");
        GetOrCreateRegion(dt, provinceMap["96"], "9605", "Kabupaten Maybrat", "KABUPATEN_KOTA");
        // After this last insert, NormalizeRegions runs over the whole table, not just the rows
        // added here. Duplicates left by SeedTestRegions, SyncWilayahIndonesia or AddRegion calls
        // are therefore deactivated too.
        GetOrCreateRegion(dt, provinceMap["96"], "9671", "Kota Sorong", "KABUPATEN_KOTA");

        // Normalize after seeding
        NormalizeRegions(moduleTables);
    }

    /// <summary>
    /// Syncs the Indonesia region list (provinsi & kabupaten/kota) from an online region-code API.
    /// Updates the local datastore without deleting existing records.
    /// </summary>
    public static async System.Threading.Tasks.Task SyncWilayahIndonesia(Dictionary<string, DataTable> moduleTables)
    {
        // Returns without error when the dictionary, key or table is missing. Unlike
        // EnsureOfflineRegions, it never creates REGIONS.
        if (moduleTables == null) return;
        if (!moduleTables.ContainsKey(TableRegions)) return;
        var dt = moduleTables[TableRegions];
        if (dt == null) return;

        // One HttpClient serves every request in this call and is disposed when the method ends.
        // The 30-second timeout applies to each request separately, and an expired request
        // surfaces as an exception from GetStringAsync.
        using var client = new System.Net.Http.HttpClient();
        client.Timeout = TimeSpan.FromSeconds(30);

        // 1. Fetch Provinces
        var provinceUrl = "https://api.kodewilayah.web.id/provinces";
        // A network failure, non-success status or timeout here propagates to the caller before
        // any row is written.
        var provinceResponse = await client.GetStringAsync(provinceUrl);
        using var docProvinsi = System.Text.Json.JsonDocument.Parse(provinceResponse);
        // The body must be a JSON object with a data array. GetProperty throws when the property
        // is missing, so an unexpected body also ends the sync with an exception.
        var provincesData = docProvinsi.RootElement.GetProperty("data");

        foreach (var prov in provincesData.EnumerateArray())
        {
            // Each code is read as a JSON number, and its text form becomes the Code. A province
            // coded 32 therefore matches a row already stored with Code "32" and reuses its Id,
            // leaving its Name unchanged.
            int codeProv = prov.GetProperty("code").GetInt32();
            string nameProv = prov.GetProperty("name").GetString() ?? "";
            // Provinces from the service get no parent. The returned Id, whether of an existing
            // row or a new one, becomes the parent for this province's regencies.
            int provinceId = GetOrCreateRegion(dt, null, codeProv.ToString(), nameProv, "PROVINSI");

            // 2. Fetch Regencies/Cities for each province
            var regencyUrl = $"https://api.kodewilayah.web.id/regencies/{codeProv}";
            // Regencies are fetched one province at a time, in sequence. A failure partway leaves
            // the provinces and regencies already processed in the table, because each row is
            // added as soon as its element is read.
            var regencyResponse = await client.GetStringAsync(regencyUrl);
            // With using inside the loop, each regency document is disposed at the end of its
            // iteration. The province document stays alive until the method returns, because
            // provincesData is still being enumerated.
            using var docRegencies = System.Text.Json.JsonDocument.Parse(regencyResponse);
            var regenciesData = docRegencies.RootElement.GetProperty("data");

            foreach (var kab in regenciesData.EnumerateArray())
            {
                int codeKab = kab.GetProperty("code").GetInt32();
                string nameKab = kab.GetProperty("name").GetString() ?? "";
                // The parent passed is the Id found or created for the province, but an existing
                // regency row with this code keeps its current parent. The sync does not call
                // NormalizeRegions, so same-named rows it adds stay active until a later
                // normalization.
                GetOrCreateRegion(dt, provinceId, codeKab.ToString(), nameKab, "KABUPATEN_KOTA");
            }
        }
    }

    /// <summary>
    /// Shared get-or-create for the offline seed and the online sync. A linear scan matches Code
    /// ignoring case across every row, of any Level or IsActive state, and returns that row's Id
    /// without changing the row. Only when nothing matches is a new active row created, with DBNull
    /// as parent for a null parentId. Each call scans the whole table, so seeding the full list
    /// rescans the growing table once per entry.
    /// </summary>
    private static int GetOrCreateRegion(DataTable dt, int? parentId, string code, string name, string level)
    {
        foreach (DataRow row in dt.Rows)
        {
            if (row["Code"] != DBNull.Value && row["Code"].ToString().Equals(code, StringComparison.OrdinalIgnoreCase))
            {
                return Convert.ToInt32(row["Id"]);
            }
        }

        var newRow = dt.NewRow();
        if (parentId.HasValue)
            newRow["ParentId"] = parentId.Value;
        else
            newRow["ParentId"] = DBNull.Value;
        
        newRow["Code"] = code;
        newRow["Name"] = name;
        newRow["Level"] = level;
        newRow["IsActive"] = true;
        dt.Rows.Add(newRow);

        // The Id read here is the value the auto-increment column assigned. For a province, it
        // becomes the parentId of its children.
        return Convert.ToInt32(newRow["Id"]);
    }

    private static void AddRegionIfNotExists(DataTable dt, string id, string parentId, string code, string name, string level)
    {
        if (dt == null) return;

        foreach (DataRow row in dt.Rows)
        {
            if (row["Id"] != DBNull.Value && row["Id"].ToString() == id)
                return;
        }

        var newRow = dt.NewRow();
        newRow["Id"] = id;
        if (!string.IsNullOrWhiteSpace(parentId)) newRow["ParentId"] = parentId;
        else newRow["ParentId"] = DBNull.Value;
        newRow["Code"] = code;
        newRow["Name"] = name;
        newRow["Level"] = level;
        newRow["IsActive"] = true;
        dt.Rows.Add(newRow);
    }
}
