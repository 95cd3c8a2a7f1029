using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace EnvDTE
{
    /// <summary>
    /// This is part of EnvDTE automation model.
    /// Please see: http://msdn.microsoft.com/en-us/library/envdte.project_members.aspx
    /// </summary>
    [TypeIdentifier,Guid("866311E6-C887-4143-9833-645F5B93F6F1"),DefaultMember("Name"), ComImport]
    public interface Project
    {
        /// <summary>
        /// This is part of EnvDTE automation model.
        /// Please see: http://msdn.microsoft.com/en-us/library/2yyfx24e.aspx
        /// </summary>
        string Name { [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// This is part of EnvDTE automation model.
        /// Please see: http://msdn.microsoft.com/en-us/library/efeykd84.aspx
        /// </summary>
        ProjectItems ProjectItems { [DispId(202)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// This is part of EnvDTE automation model.
    /// Please see: http://msdn.microsoft.com/en-us/library/envdte.projects_members.aspx
    /// </summary>
    [TypeIdentifier,Guid("E3EC0ADD-31B3-461F-8303-8A5E6931257A"),DefaultMember("Item"), ComImport]
    public interface Projects : IEnumerable
    {
        /// <summary>
        /// This is part of EnvDTE automation model.
        /// Please see: http://msdn.microsoft.com/en-us/library/ewfyt8hy.aspx
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// This is part of EnvDTE automation model.
    /// Please see: http://msdn.microsoft.com/en-us/library/envdte._dte_members.aspx
    /// </summary>
    [Guid("04A72314-32E9-48E2-9B87-A63603454F3E"),TypeIdentifier,DefaultMember("Name"), ComImport]
    public interface _DTE
    {
        /// <summary>
        /// This is part of EnvDTE automation model.
        /// Please see: http://msdn.microsoft.com/en-us/library/c8e97bzz.aspx
        /// </summary>    
        Solution Solution { [DispId(209)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// This is part of EnvDTE automation model.
    /// </summary>
    [Guid("04A72314-32E9-48E2-9B87-A63603454F3E"),TypeIdentifier, ComImport]
    public interface DTE : _DTE
    {
    }

    /// <summary>
    /// This is part of EnvDTE automation model.
    /// </summary>
    [Guid("26F6CC4B-7A48-4E4D-8AF5-9E960232E05F"),TypeIdentifier, ComImport]
    public interface Solution : _Solution
    {
    }

    /// <summary>
    /// This is part of EnvDTE automation model.
    /// Please see: http://msdn.microsoft.com/en-us/library/envdte.solution_members.aspx
    /// </summary> 
    [TypeIdentifier,Guid("26F6CC4B-7A48-4E4D-8AF5-9E960232E05F"),DefaultMember("Item"), ComImport]
    public interface _Solution : IEnumerable
    {
        /// <summary>
        /// This is part of EnvDTE automation model.
        /// Please see: http://msdn.microsoft.com/en-us/library/euctwh81.aspx
        /// </summary>
        string FullName { [DispId(28)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// This is part of EnvDTE automation model.
        /// Please see: http://msdn.microsoft.com/en-us/library/03ds8dzt.aspx
        /// </summary>
        [DispId(42)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ProjectItem FindProjectItem([MarshalAs(UnmanagedType.BStr)] string FileName);
    }

    /// <summary>
    /// This is part of EnvDTE automation model.
    /// Please see: http://msdn.microsoft.com/en-us/library/envdte.projectitem_members.aspx
    /// </summary>
    [Guid("0B48100A-473E-433C-AB8F-66B9739AB620"),TypeIdentifier, ComImport]
    public interface ProjectItem
    {
        /// <summary>
        /// This is part of EnvDTE automation model.
        /// Please see: http://msdn.microsoft.com/en-us/library/fedb86ts.aspx
        /// </summary>
        [IndexerName("FileNames")]
        string this[[In] short index] { [DispId(11)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// This is part of EnvDTE automation model.
        /// Please see: http://msdn.microsoft.com/en-us/library/bwsy5e47.aspx
        /// </summary>
        short FileCount { [DispId(13)] get; }

        /// <summary>
        /// This is part of EnvDTE automation model.
        /// Please see: http://msdn.microsoft.com/en-us/library/ecbzbw8h.aspx
        /// </summary>
        [SpecialName, DispId(204)]
        bool get_IsOpen([In, MarshalAs(UnmanagedType.BStr)] string ViewKind="{FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF}");
        /// <summary>
        /// This is part of EnvDTE automation model.
        /// Please see: http://msdn.microsoft.com/en-us/library/decsw76y.aspx
        /// </summary>
        [DispId(118)]
        void Save([MarshalAs(UnmanagedType.BStr)] string FileName="");
    }

    /// <summary>
    /// This is part of EnvDTE automation model.
    /// Please see: http://msdn.microsoft.com/en-us/library/envdte.projectitems_members.aspx
    /// </summary>
    [TypeIdentifier,Guid("8E2F1269-185E-43C7-8899-950AD2769CCF"),DefaultMember("Item"), ComImport]
    public interface ProjectItems : IEnumerable
    {
        /// <summary>
        /// This is part of EnvDTE automation model.
        /// Please see: http://msdn.microsoft.com/en-us/library/3b998e96.aspx
        /// </summary>
        [DispId(202)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ProjectItem AddFromFile([In, MarshalAs(UnmanagedType.BStr)] string FileName);
    }

    /// <summary>
    /// This is part of EnvDTE automation model.
    /// </summary>
    public abstract class Constants
    {
        /// <summary>
        /// This is part of EnvDTE automation model.
        /// </summary>
        public const string vsViewKindAny = "{FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF}";
    }
}
