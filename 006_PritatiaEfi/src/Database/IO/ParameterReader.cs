/*
 * Reads parameter definitions from the product database, choosing which record type to build by
 * reconciling the translation table's type with the tables in which the parameter id appears. Each
 * public Read resolves a TranslationRecord and passes it to GetParameter. There, GetClass picks a
 * class and DeserializeParameter runs a class-specific query. When that query yields nothing,
 * CoerceParameter tries other forms, and a plain Parameter fetched by id is the last resort.
 * Enumeration values are filtered by the target firmware number fixed at construction, and
 * enumeration sources are loaded once into a cache that later reads share.
 */
using Pritatia.Efi.Database.Objects;
using Pritatia.Efi.Db;
using Pritatia.Efi.HTL;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Resources;
using Pritatia.Efi.Sdk;
using Parameter = Pritatia.Efi.Database.Objects.Parameter;

namespace Pritatia.Efi.Database.IO;

public class ParameterReader
{
    const string TableQueryColumns = @"SELECT p.id, label, p.description, p.fullName, toolTip, minDescription, maxDescription, prefix, suffix, format, su.type, su.id as unit, xAxisPId, yAxisPId, attributeFlags, xAxisChannelPId, yAxisChannelPId";

    const string TableQuerySelect = @"SELECT p.id, label, p.description, p.fullName, toolTip, minDescription, maxDescription, prefix, suffix, format, su.type, su.id as unit, xAxisPId, yAxisPId, attributeFlags, xAxisChannelPId, yAxisChannelPId FROM tblParameters p
                                        INNER JOIN tblScalarParameters sp ON p.id = sp.parameterId
                                        INNER JOIN tblScalarUnits su ON su.id = sp.unitId
                                        INNER JOIN tblScalarLimits sr ON sp.limitId = sr.id
                                        INNER JOIN luFormats f ON su.formatId = f.id
                                        INNER JOIN tblParameterTables pt ON pt.parameterId = p.id";

    /// <summary>
    /// DeserializeParameter fills {0} with the parameter id through string.Format. Because every
    /// join is an inner join, a parameter lacking a scalar, unit, limit, format or table row yields
    /// no row.
    /// </summary>
    const string TableQuery = @"SELECT p.id, label, p.description, p.fullName, toolTip, minDescription, maxDescription, prefix, suffix, format, su.type, su.id as unit, xAxisPId, yAxisPId, attributeFlags, xAxisChannelPId, yAxisChannelPId FROM tblParameters p
                                        INNER JOIN tblScalarParameters sp ON p.id = sp.parameterId
                                        INNER JOIN tblScalarUnits su ON su.id = sp.unitId
                                        INNER JOIN tblScalarLimits sr ON sp.limitId = sr.id
                                        INNER JOIN luFormats f ON su.formatId = f.id
                                        INNER JOIN tblParameterTables pt ON pt.parameterId = p.id WHERE p.id = {0}";

    public Logging.IPritatiaLogger Logger { get; }
    protected TranslationTable _htt;
    /// <summary>
    /// The firmware version in the integer form the database uses, converted once in the
    /// constructor and handed to both enumeration query builders.
    /// </summary>
    private int _targetFirmware;
    public PritatiaProductDb ProductDb { get; }

    public ParameterReader(TranslationTable htt, PritatiaProductDb pritatiaProductDb, IPritatiaLogger? logger = null) :
        this(htt, pritatiaProductDb, FirmwareVersion.Invalid, logger)
    {
        throw new NotImplementedException("NEED fw version - pass it in, or do a look up into the build records for a target firmware version in tblBuilds?");
    }
    /// <summary>
    /// PritatiaBitConverter.ToDb converts the firmware version here, once, so every later
    /// enumeration query reuses the same number.
    /// </summary>
    public ParameterReader(TranslationTable htt, PritatiaProductDb pritatiaProductDb, FirmwareVersion firmwareVersion, IPritatiaLogger? logger = null)
    {
        _htt = htt;
        this.ProductDb = pritatiaProductDb;
        Logger = DebugLogger.SafeLogger(logger);
        _targetFirmware = (int)PritatiaBitConverter.ToDb(firmwareVersion);
    }

    private Dictionary<int, string>? _enumerationSources;

    /// <summary>
    /// The first call loads every id/source pair from tblEnumerations, and later calls only read
    /// the dictionary. An id missing from that table makes the indexer throw KeyNotFoundException,
    /// and a repeated id in the table makes Add throw during the load.
    /// </summary>
    private string EnumerationSource(int enumerationId)
    {
        if (_enumerationSources == null)
        {
            _enumerationSources = new Dictionary<int, string>();
            var levs = ProductDb.DeserializeAll<PritatiaEnumeration>("select id, source from tblEnumerations");
            foreach (var lev in levs)
            {
                _enumerationSources.Add(lev.Id, lev.Source);
            }
        }
        return _enumerationSources[enumerationId];
    }
    /// <summary>
    /// Translation Tables are presented as the definitive description of type.
    /// If a type mismatch to the appropriate Db class exists, a warning message
    /// is written to the log and the database's type is trusted.
    /// 
    /// In cases where a type (e.g. enum) isn't found, attempts will be 
    /// made to coerce the result into a suitable equivlant, along with warning logging.
    /// </summary>
    /// <param name="paramTranslationRecord"></param>
    /// <returns></returns>
    private Parameter? CoerceParameter(TranslationRecord paramTranslationRecord)
    {
        string? warning = null;
        Parameter? coercedParam = null;
        var targetType = DbTypeConverter.PritatiaDbClass(paramTranslationRecord.Type);
        // The translation table says Scalar but the scalar read failed, so Boolean is tried first
        // and Enumeration second. The warning is set only when the Boolean attempt returns null.
        if (targetType == PritatiaDbValueTypes.Scalar)
        {
            coercedParam = DeserializeParameter(paramTranslationRecord, PritatiaDbValueTypes.Boolean);
            if (coercedParam == null)
            {
                warning = $"coerce  {paramTranslationRecord.Parameter} to Bool not succ, try enum";
                coercedParam = DeserializeParameter(paramTranslationRecord, PritatiaDbValueTypes.Enumeration);
            }
        }
        else if (targetType == PritatiaDbValueTypes.Boolean)
        {
            // Reads the plain parameter row as a BooleanParameter, with the query itself supplying
            // the 'False' and 'True' labels and unit 0.
            var query = $"select *, 'False' as zero, 'True' as nonZero, 0 as unitId from {Parameter.TableSource} where id = {(int)paramTranslationRecord.Id};";
            coercedParam = ProductDb.DeserializeFrom<BooleanParameter>(query);
        }
        else
        {
            // Enumeration and other classes have no coercion path and yield null.
            warning = $"enum -> x coerce: {paramTranslationRecord.Parameter}";
        }
        // A warning is only built, and so only logged, when the Boolean attempt failed or no coercion path exists.
        if (!string.IsNullOrEmpty(warning))
        {
            warning += $" final coerced?: {coercedParam != null}";
            Logger.Warning(warning);
        }
        return coercedParam;
    }
    /// <summary>
    /// Prefers the unified enumeration link. When that row exists, the values query uses its enum
    /// id, the source from EnumerationSource and the target firmware. Otherwise it logs a warning,
    /// reads the first legacy link row and switches to the legacy builder keyed only by product,
    /// parameter and firmware.
    /// </summary>
    private EnumerationParameter? DeserializeEnum(TranslationRecord paramTranslationRecord, PritatiaDbValueTypes targetType)
    {
        string queryString;
        EnumerationParameter? enumParam = null;
        PritatiaProductDbQueryBuilder? querier = null;

        queryString = $"select * from tblParameters p join tblUnifiedParameterEnumerations ue on p.id = parameterId where p.id = {paramTranslationRecord.Id};";
        enumParam = ProductDb.DeserializeFrom<EnumerationParameter>(queryString);
        if (enumParam != null)
        {
            querier = new EnumerationParameterQueryStringBuilder(
                    (int)_htt.Product,
                    (int)paramTranslationRecord.Id,
                    enumParam.EnumId,
                    EnumerationSource(enumParam.EnumId),
                    _targetFirmware);
        }
        // querier is set whenever enumParam is non-null, so this branch runs exactly when no
        // unified entry was found.
        if (enumParam == null || querier == null)
        {
            Logger.Warning($"{paramTranslationRecord} should have a unified enumeration entry");
            queryString = $"select p.*, ep.enumId from tblParameters p join tblEnumerationParameters ep on p.id = ep.parameterId where p.id = {paramTranslationRecord.Id} LIMIT 1;";
            enumParam = ProductDb.DeserializeFrom<EnumerationParameter>(queryString);
            querier = new LegacyEnumerationParameterQueryStringBuilder(
                (int)_htt.Product,
                (int)paramTranslationRecord.Id,
                _targetFirmware);
        }
        // Values are attached only when some parameter row was found; a parameter absent from both
        // link tables returns null.
        if (enumParam != null && querier != null)
        {
            enumParam.Values = ProductDb.DeserializeAll<EnumerationValue>(querier.QueryString);
        }
        return enumParam;
    }
    /// <summary>
    /// Scalar queries are narrowed by product and parameter id, Boolean queries by parameter id
    /// alone, and Table reads a PritatiaTableComposition through TableQuery. Unclassified and any
    /// other class fall to default and return null.
    /// </summary>
    private Parameter? DeserializeParameter(TranslationRecord paramTranslationRecord, PritatiaDbValueTypes targetType)
    {
        PritatiaProductDbQueryBuilder? querier = null;
        Parameter? param = null;
        switch (targetType)
        {
            case PritatiaDbValueTypes.Scalar:
                querier = new ScalarParameterQueryStringBuilder((int)_htt.Product, (int)paramTranslationRecord.Id);
                return ProductDb.DeserializeFrom<ScalarParameter>(querier.QueryString);
            case PritatiaDbValueTypes.Enumeration:
                return DeserializeEnum(paramTranslationRecord, targetType);
            case PritatiaDbValueTypes.Boolean:
                querier = new BooleanParameterQueryStringBuilder((int)paramTranslationRecord.Id);
                return ProductDb.DeserializeFrom<BooleanParameter>(querier.QueryString);
            case PritatiaDbValueTypes.Table:
                return ProductDb.DeserializeFrom<PritatiaTableComposition>(string.Format(TableQuery, paramTranslationRecord.Id));
            default:
                return param;

        }
    }

    // GetClass handles <gen> method definitions. HTT type first -> Db Class if base type (scalar, bool, etc.) or... 
    private PritatiaDbValueTypes GetClass(TranslationRecord paramTranslationRecord)
    {
        PritatiaDbValueTypes type = DbTypeConverter.PritatiaDbClass(paramTranslationRecord.Type);
        bool loudLogMismatch = true;
        // Each subquery counts the rows for this id in one class table, and DbClass turns those
        // counts into flags.
        var dbClass = ProductDb.DeserializeFrom<DbClass>(string.Format(@"select
                    (select count(parameterId) from tblParameterTables where parameterId = {0}) as IsTable,
                    (select count(parameterId) from tblScalarParameters where parameterId = {0}) as IsScalar,
                    (select count(parameterId) from tblBooleanParameters where parameterId = {0}) as  IsBoolean,
                    (select count(parameterId) from tblEnumerationParameters where parameterId = {0}) as  IsEnumeration", paramTranslationRecord.Id));
        if (dbClass != null)
        {
            // A classified database class always replaces the translation table type. A warning is
            // written only when the translation type is not Scalar and the database says Table.
            // For example, translation Boolean with database Table logs a warning and returns
            // Table, whereas translation Scalar with database Enumeration returns Enumeration
            // silently.
            if (dbClass.Class != PritatiaDbValueTypes.Unclassified)
            {
                if (type != dbClass.Class)
                {
                    if (type == PritatiaDbValueTypes.Scalar)
                    {
                        // suppress log warning when the Translation Table is used - intentional for 2021 calibrations
                    }
                    else
                    {
                        if (dbClass.Class == PritatiaDbValueTypes.Table)
                        {
                            Logger.Warning($"{paramTranslationRecord.Parameter}({paramTranslationRecord.Id}) HTT/Db Mismatch Db:{dbClass.Class} HTT:{paramTranslationRecord.Type}, fix Product Db!");
                        }
                    }
                }
                type = dbClass.Class;
                loudLogMismatch = false;
            }
        }
        // Reached when the class row is missing or Unclassified, in which case the translation
        // table type is kept.
        if (loudLogMismatch)
        {
            Logger.Warning($"{paramTranslationRecord.Parameter}({paramTranslationRecord.Id}) Unclassified in Db, use Translation Table class:{type})");
        }
        return type;
    }

    /// <summary>
    /// Attempts to determine and read the best definition available from the HTT and PritatiaDb pairing.
    /// </summary>
    /// <param name="paramTranslationRecord"></param>
    /// <returns></returns>
    private Parameter? GetParameter(TranslationRecord paramTranslationRecord)
    {
        // The order is: classify, read as that class, coerce if that read was empty, then fall
        // back to a generic record by id.
        PritatiaDbValueTypes t = GetClass(paramTranslationRecord);
        Parameter? hp = DeserializeParameter(paramTranslationRecord, t);
        if (hp == null)
        {
            // Rows plus Columns above 2 means a shape larger than 1x1. A 1x1 record (sum 2) is
            // still coerced, while a 2x1 non-scalar record (sum 3) is only logged and skips
            // coercion.
            if (t != PritatiaDbValueTypes.Scalar && (paramTranslationRecord.Rows + paramTranslationRecord.Columns) > 2)
            {
                Logger.Error($"only support scalar tables at moment and this isn't classified. {paramTranslationRecord.Parameter}");
            }
            else
            {
                hp = CoerceParameter(paramTranslationRecord);
            }
        }
        if (hp == null)
        {
            Logger.Warning($"missing classification of {paramTranslationRecord.Parameter}");
            // The last resort returns a plain Parameter with no class-specific data, which may
            // itself be null.
            hp = ProductDb.Deserialize<Parameter>(paramTranslationRecord.Id);
        }
        return hp;
    }

    #region Composite Object Retrieval 
    /// <summary>
    /// The three overloads differ only in how the TranslationRecord is obtained: passed in, looked
    /// up by numeric id, or looked up by Parameters value.
    /// </summary>
    public Parameter? Read(TranslationRecord translationRecord)
    {
        return GetParameter(translationRecord);
    }
    public Parameter? Read(uint param)
    {
        TranslationRecord tr = _htt.Translation(param);
        return GetParameter(tr);
    }
    public Parameter? Read(Parameters param)
    {
        TranslationRecord tr = _htt[param];
        return GetParameter(tr);
    }
    #endregion

    /// <summary>
    /// Maps the per-table counts from the class query. Table carries an empty name because the
    /// object is read from a computed select rather than a table.
    /// </summary>
    public class DbClass : IDbSingleTableObjectMapping
    {
        internal const string ClassQuery = @"select
                    (select count(parameterId) from tblParameterTables where parameterId = {0}) as IsTable,
                    (select count(parameterId) from tblScalarParameters where parameterId = {0}) as IsScalar,
                    (select count(parameterId) from tblBooleanParameters where parameterId = {0}) as  IsBoolean,
                    (select count(parameterId) from tblEnumerationParameters where parameterId = {0}) as  IsEnumeration";
        public string Table => @"";
        [DbFieldName("IsScalar")]
        public bool IsScalar { get; set; }
        [DbFieldName("IsEnumeration")]
        public bool IsEnumeration { get; set; }
        [DbFieldName("IsBoolean")]
        public bool IsBoolean { get; set; }
        [DbFieldName("IsTable")]
        public bool IsTable { get; set; }

        /// <summary>
        /// Precedence is Table, then Scalar, then Enumeration, then Boolean. For example, a
        /// parameter present in both the scalar and table tables is classed as Table.
        /// </summary>
        public PritatiaDbValueTypes Class
        {
            get
            {
                if (IsTable) { return PritatiaDbValueTypes.Table; }
                if (IsScalar) { return PritatiaDbValueTypes.Scalar; }
                if (IsEnumeration) { return PritatiaDbValueTypes.Enumeration; }
                if (IsBoolean) { return PritatiaDbValueTypes.Boolean; }
                return PritatiaDbValueTypes.Unclassified;
            }
        }
    }

}
