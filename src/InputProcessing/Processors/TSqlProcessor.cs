using System;

namespace MelnoTec.SpellSharp.InputProcessing.Processors
{
    /// <summary>
    /// Processor for T-SQL source; its scanner, lexical element and parser steps are shown below.
    /// </summary>
    public class TSqlProcessor : Processor<TSqlProcessor.LexicalElements>
    {
        /// <summary>
        /// Keyword literals are compared without regard to case, so "select" and "SELECT" map to
        /// the same element.
        /// </summary>
        [LexicalElementComparison(StringComparison.OrdinalIgnoreCase)]
        public enum LexicalElements
        {
            /// <summary>
            /// Unknown, WhiteSpace and Comment carry no literal, so they are never matched from a
            /// keyword.
            /// </summary>
            Unknown,
            WhiteSpace,
            Comment,
            [LexicalLiteral("ADD")]
            Add,
            [LexicalLiteral("ALL")]
            All,
            [LexicalLiteral("ALTER")]
            Alter,
            [LexicalLiteral("AND")]
            And,
            [LexicalLiteral("ANY")]
            Any,
            [LexicalLiteral("AS")]
            As,
            [LexicalLiteral("ASC")]
            Asc,
            [LexicalLiteral("AUTHORIZATION")]
            Authorization,
            [LexicalLiteral("BACKUP")]
            Backup,
            [LexicalLiteral("BEGIN")]
            Begin,
            [LexicalLiteral("BETWEEN")]
            Between,
            [LexicalLiteral("BREAK")]
            Break,
            [LexicalLiteral("BROWSE")]
            Browse,
            [LexicalLiteral("BULK")]
            Bulk,
            [LexicalLiteral("BY")]
            By,
            [LexicalLiteral("CASCADE")]
            Cascade,
            [LexicalLiteral("CASE")]
            Case,
            [LexicalLiteral("CHECK")]
            Check,
            [LexicalLiteral("CHECKPOINT")]
            Checkpoint,
            [LexicalLiteral("CLOSE")]
            Close,
            [LexicalLiteral("CLUSTERED")]
            Clustered,
            [LexicalLiteral("COALESCE")]
            Coalesce,
            [LexicalLiteral("COLLATE")]
            Collate,
            [LexicalLiteral("COLUMN")]
            Column,
            [LexicalLiteral("COMMIT")]
            Commit,
            [LexicalLiteral("COMPUTE")]
            Compute,
            [LexicalLiteral("CONSTRAINT")]
            Constraint,
            [LexicalLiteral("CONTAINS")]
            Contains,
            [LexicalLiteral("CONTAINSTABLE")]
            ContainsTable,
            [LexicalLiteral("CONTINUE")]
            Continue,
            [LexicalLiteral("CONVERT")]
            Convert,
            [LexicalLiteral("CREATE")]
            Create,
            [LexicalLiteral("CROSS")]
            Cross,
            [LexicalLiteral("CURRENT")]
            Current,
            [LexicalLiteral("CURRENT_DATE")]
            Current_Date,
            [LexicalLiteral("CURRENT_TIME")]
            Current_Time,
            [LexicalLiteral("CURRENT_TIMESTAMP")]
            Current_TimeStamp,
            [LexicalLiteral("CURRENT_USER")]
            Current_User,
            [LexicalLiteral("CURSOR")]
            Cursor,
            [LexicalLiteral("DATABASE")]
            Database,
            [LexicalLiteral("DBCC")]
            Dbcc,
            [LexicalLiteral("DEALLOCATE")]
            Deallocate,
            [LexicalLiteral("DECLARE")]
            Declare,
            [LexicalLiteral("DEFAULT")]
            Default,
            [LexicalLiteral("DELETE")]
            Delete,
            [LexicalLiteral("DENY")]
            Deny,
            [LexicalLiteral("DESC")]
            Desc,
            [LexicalLiteral("DISK")]
            Disk,
            [LexicalLiteral("DISTINCT")]
            Distinct,
            [LexicalLiteral("DISTRIBUTED")]
            Distributed,
            [LexicalLiteral("DOUBLE")]
            Double,
            [LexicalLiteral("DROP")]
            Drop,
            [LexicalLiteral("DUMP")]
            Dump,
            [LexicalLiteral("ELSE")]
            Else,
            [LexicalLiteral("END")]
            End,
            [LexicalLiteral("ERRLVL")]
            ErrorLevel,
            [LexicalLiteral("ESCAPE")]
            Escape,
            [LexicalLiteral("EXCEPT")]
            Except,
            /// <summary>
            /// Both spellings map to one element, so "EXEC" and "EXECUTE" are treated alike.
            /// </summary>
            [LexicalLiteral("EXECUTE")]
            [LexicalLiteral("EXEC")]
            Execute,
            [LexicalLiteral("EXISTS")]
            Exists,
            [LexicalLiteral("EXIT")]
            Exit,
            [LexicalLiteral("EXTERNAL")]
            External,
            [LexicalLiteral("FETCH")]
            Fetch,
            [LexicalLiteral("FILE")]
            File,
            [LexicalLiteral("FILLFACTOR")]
            Fillfactor,
            [LexicalLiteral("FOR")]
            For,
            [LexicalLiteral("FOREIGN")]
            Foreign,
            [LexicalLiteral("FREETEXT")]
            FreeText,
            [LexicalLiteral("FREETEXTTABLE")]
            FreeTextTable,
            [LexicalLiteral("FROM")]
            From,
            [LexicalLiteral("FULL")]
            Full,
            [LexicalLiteral("FUNCTION")]
            Function,
            [LexicalLiteral("GOTO")]
            Goto,
            [LexicalLiteral("GRANT")]
            Grant,
            [LexicalLiteral("GROUP")]
            Group,
            [LexicalLiteral("HAVING")]
            Having,
            [LexicalLiteral("HOLDLOCK")]
            HoldLock,
            [LexicalLiteral("IDENTITY")]
            Identity,
            [LexicalLiteral("IDENTITY_INSERT")]
            Identity_Insert,
            [LexicalLiteral("IDENTITYCOL")]
            IdentityColumn,
            [LexicalLiteral("IF")]
            If,
            [LexicalLiteral("IN")]
            In,
            [LexicalLiteral("INDEX")]
            Index,
            [LexicalLiteral("INNER")]
            Inner,
            [LexicalLiteral("INSERT")]
            Insert,
            [LexicalLiteral("INTERSECT")]
            Intersect,
            [LexicalLiteral("INTO")]
            Into,
            [LexicalLiteral("IS")]
            Is,
            [LexicalLiteral("JOIN")]
            Join,
            [LexicalLiteral("KEY")]
            Key,
            [LexicalLiteral("KILL")]
            Kill,
            [LexicalLiteral("LEFT")]
            Left,
            [LexicalLiteral("LIKE")]
            Like,
            [LexicalLiteral("LINENO")]
            LineNumber,
            [LexicalLiteral("LOAD")]
            Load,
            [LexicalLiteral("MERGE")]
            Merge,
            [LexicalLiteral("NATIONAL")]
            National,
            /// <summary>
            /// The literal has a trailing space, so it matches only text that includes that space.
            /// </summary>
            [LexicalLiteral("NOCHECK ")]
            NoCheck,
            [LexicalLiteral("NONCLUSTERED")]
            NonClustered,
            [LexicalLiteral("NOT")]
            Not,
            [LexicalLiteral("NULL")]
            Null,
            [LexicalLiteral("NULLIF")]
            NullIf,
            [LexicalLiteral("OF")]
            Of,
            [LexicalLiteral("OFF")]
            Off,
            [LexicalLiteral("OFFSETS")]
            Offsets,
            [LexicalLiteral("ON")]
            On,
            [LexicalLiteral("OPEN")]
            Open,
            [LexicalLiteral("OPENDATASOURCE")]
            OpenDataSource,
            [LexicalLiteral("OPENQUERY")]
            OpenQuery,
            [LexicalLiteral("OPENROWSET")]
            OpenRowSet,
            [LexicalLiteral("OPENXML")]
            OpenXml,
            [LexicalLiteral("OPTION")]
            Option,
            [LexicalLiteral("OR")]
            Or,
            [LexicalLiteral("ORDER")]
            Order,
            [LexicalLiteral("OUTER")]
            Outer,
            [LexicalLiteral("OVER")]
            Over,
            [LexicalLiteral("PERCENT")]
            Percent,
            [LexicalLiteral("PIVOT")]
            Pivot,
            [LexicalLiteral("PLAN")]
            Plan,
            [LexicalLiteral("PRECISION")]
            Precision,
            [LexicalLiteral("PRIMARY")]
            Primary,
            [LexicalLiteral("PRINT")]
            Print,
            /// <summary>
            /// Both the short and long forms map to Procedure.
            /// </summary>
            [LexicalLiteral("PROCEDURE")]
            [LexicalLiteral("PROC")]
            Procedure,
            [LexicalLiteral("PUBLIC")]
            Public,
            [LexicalLiteral("RAISERROR")]
            RaiseError,
            [LexicalLiteral("READ")]
            Read,
            [LexicalLiteral("READTEXT")]
            ReadText,
            [LexicalLiteral("RECONFIGURE")]
            Reconfigure,
            [LexicalLiteral("REFERENCES")]
            References,
            [LexicalLiteral("REPLICATION")]
            Replication,
            [LexicalLiteral("RESTORE")]
            Restore,
            [LexicalLiteral("RESTRICT")]
            Restrict,
            [LexicalLiteral("RETURN")]
            Return,
            [LexicalLiteral("REVERT")]
            Revert,
            [LexicalLiteral("REVOKE")]
            Revoke,
            [LexicalLiteral("RIGHT")]
            Right,
            [LexicalLiteral("ROLLBACK")]
            Rollback,
            [LexicalLiteral("ROWCOUNT")]
            RowCount,
            [LexicalLiteral("ROWGUIDCOL")]
            RowGuidColumn,
            [LexicalLiteral("RULE")]
            Rule,
            [LexicalLiteral("SAVE")]
            Save,
            [LexicalLiteral("SCHEMA")]
            Schema,
            [LexicalLiteral("SECURITYAUDIT")]
            SecurityAudit,
            [LexicalLiteral("SELECT")]
            Select,
            [LexicalLiteral("SESSION_USER")]
            Session_User,
            [LexicalLiteral("SET")]
            Set,
            [LexicalLiteral("SETUSER")]
            SetUser,
            [LexicalLiteral("SHUTDOWN")]
            Shutdown,
            [LexicalLiteral("SOME")]
            Some,
            [LexicalLiteral("STATISTICS")]
            Statistics,
            [LexicalLiteral("SYSTEM_USER")]
            System_User,
            [LexicalLiteral("TABLE")]
            Table,
            [LexicalLiteral("TABLESAMPLE")]
            TableSample,
            [LexicalLiteral("TEXTSIZE")]
            TextSize,
            [LexicalLiteral("THEN")]
            Then,
            [LexicalLiteral("TO")]
            To,
            [LexicalLiteral("TOP")]
            Top,
            /// <summary>
            /// Both "TRAN" and "TRANSACTION" map to Transaction.
            /// </summary>
            [LexicalLiteral("TRAN")]
            [LexicalLiteral("TRANSACTION")]
            Transaction,
            [LexicalLiteral("TRIGGER")]
            Trigger,
            [LexicalLiteral("TRUNCATE")]
            Truncate,
            [LexicalLiteral("TSEQUAL")]
            TSequal,
            [LexicalLiteral("UNION")]
            Union,
            [LexicalLiteral("UNIQUE")]
            Unique,
            [LexicalLiteral("UNPIVOT")]
            UnPivot,
            [LexicalLiteral("UPDATE")]
            Update,
            [LexicalLiteral("UPDATETEXT")]
            UpdateText,
            [LexicalLiteral("USE")]
            Use,
            [LexicalLiteral("USER")]
            User,
            [LexicalLiteral("VALUES")]
            Values,
            [LexicalLiteral("VARYING")]
            Varying,
            [LexicalLiteral("VIEW")]
            View,
            [LexicalLiteral("WAITFOR")]
            WaitFor,
            [LexicalLiteral("WHEN")]
            When,
            [LexicalLiteral("WHERE")]
            Where,
            [LexicalLiteral("WHILE")]
            While,
            [LexicalLiteral("WITH")]
            With,
            [LexicalLiteral("WRITETEXT")]
            WriteText
        }

        protected override IScanner CreateScanner()
        {
            return new TSqlScanner();
        }

        protected override IParser CreateParser()
        {
            return new TSqlParser();
        }

        public class TSqlScanner : Scanner<bool>
        {
            /// <summary>
            /// Every char is appended, so the whole input stays one token.
            /// </summary>
            protected override ScanningActions DetermineScanningAction(ScanningState state)
            {
                return ScanningActions.AppendCurrentChar;
            }


            /// <summary>
            /// Every token is classed as Unknown, whatever its text.
            /// </summary>
            protected override LexicalElements DetermineLexicalElement(string text, bool isTag)
            {
                return LexicalElements.Unknown;
            }
        }

        public class TSqlParser : Parser
        {
            /// <summary>
            /// No token is selected, so no word from T-SQL input is checked.
            /// </summary>
            protected override void Parse(ParsingState current)
            {
            }
        }
    }
}
