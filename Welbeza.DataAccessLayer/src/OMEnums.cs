namespace Welbeza
{
    /// <summary>
    /// What went wrong, as an OMError reports it.
    /// </summary>
    public enum OMErrorCodes
    {
        EXCEPTION,
        UnExpected,
        ERR_105_EXCEPTION,
        RetVal_GE_UNEXPECTED,
        e24001,
        CORE_PARAM_EXCEPTION,
        QueryBuildException,
        QueryFailed,
        SearchExceptionOccurred,
        NewSearchException,
        GETHIERARCHIES,
        GetHierarchyObject,
        PREPAREDYNAMICSTRUCTUREQUERY,
        PRE_PARE_REINSERT_QUERY_EXCEPTION,
        OMEC_DAL_FILTER_COMBINATION_IS_EMPTY,
        UNACCEPTABLE_SEARCH_RESULT_COUNT,
        SERVER_CLIENT_INTERACTION_ERROR,
        RelationShipNameNotFound,
        PrivilegeCheckedException,
        NoSchemaLoadedAtInitializationError,
        CREATE_TABLE_FAILED,
        CreateTableError = CREATE_TABLE_FAILED,
        ALTER_COMPLEX_TABLE_FAILED,
        UPDATE_TABLE_FAILED,
        DROP_ODS_STOREDPROCEDURES_FAILED
    }

    /// <summary>
    /// The part of the system an OMError comes from.
    /// </summary>
    public enum OMErrorObjectType
    {
        None,
        DALAYER,
        QueryProcessor,
        QUERYPROCESSOR = QueryProcessor,
        OmQueryProcessor,
        SQLQueryProcessor,
        SQLQUERYPROCESSOR = SQLQueryProcessor,
        SEARCH,
        NSEARCH,
        NSearch = NSEARCH,
        OMEOT_NSEARCH,
        QueryResult,
        REQUEST,
        Association,
        Exceptions,
        ObjectManager,
        OMEOBJECT_CA,
        OMEOBJECT_ENTITY,
        OMSystemError,
        ODS,
        Table
    }

    /// <summary>
    /// How grave an OMError is.
    /// </summary>
    public enum OMErrorType
    {
        Information,
        WARNING,
        ERROR,
        EXCEPTION,
        Exception = EXCEPTION,
        SelfException,
        SystemError,
        SystemExceptionError,
        OtherError,
        Critical,
        FATAL,
        Fatal = FATAL,
        Partial,
        Complete,
        OMET_COMMON,
        OMET_SYSTEM,
        OME_TYPE_UNEXPECTED
    }

    /// <summary>
    /// The comparison of a criterion added with QueryProcessor.AddClause.
    /// </summary>
    public enum OMOperator
    {
        EQUALTO,
        EqualTo = EQUALTO
    }

    /// <summary>
    /// How the value of a criterion added with QueryProcessor.AddClause is bound.
    /// </summary>
    public enum OMFieldDataType
    {
        STRING,
        DbString = STRING,
        INTEGRAL
    }

    /// <summary>
    /// How a criterion added with QueryProcessor.AddClause joins the criteria added before it.
    /// </summary>
    public enum OMConjunction
    {
        AND,
        Or
    }
}
