namespace MelnoTec.SpellSharp.InputProcessing
{
    /// <summary>
    /// Describes scanned input text type.
    /// </summary>
    public enum ProcessorType
    {
        /// <summary>
        /// Unknown input. Null-object pattern processor will be created and used. 
        /// </summary>
        Unknown,

        /// <summary>
        /// Input is presumed to be C# code.
        /// </summary>
        CSharp,

        /// <summary>
        /// Input is presumed to be .NET member (common namespace, type, member) name(s).
        /// </summary>
        DotNetNaming,

        /// <summary>
        /// Input is presumed to be plain text.
        /// </summary>
        Text,

        /// <summary>
        /// Input is presumed to be TSQL code.
        /// </summary>
        TSql,

        /// <summary>
        /// Input is presumed to be XML code/data fragment
        /// </summary>
        XmlFragment
    }
}
