using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

namespace EnvDTE80
{
    /// <summary>
    /// This is part of EnvDTE automation model.
    /// Please see: http://msdn.microsoft.com/en-us/library/envdte.projects_members.aspx
    /// </summary>
    [Guid("FA238614-FBB1-4314-A7F7-49AE8BB6C6BA"),TypeIdentifier,DefaultMember("Item"), ComImport]
    public interface Solution2 : EnvDTE._Solution, IEnumerable
    {
        /// <summary>
        /// This is part of EnvDTE automation model.
        /// Please see: http://msdn.microsoft.com/en-us/library/envdte._dte_members.aspx
        /// </summary>    
        EnvDTE.Projects Projects { [DispId(41)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// The solution folder comes back as a Project, so files are added to it through its
        /// ProjectItems like any project.
        /// </summary>
        [DispId(102)]
        [return: MarshalAs(UnmanagedType.Interface)]
        EnvDTE.Project AddSolutionFolder([MarshalAs(UnmanagedType.BStr)] string Name);
    }

    /// <summary>
    /// This is part of EnvDTE automation model.
    /// Please see: http://msdn.microsoft.com/en-us/library/envdte.projects_members.aspx
    /// </summary>
    [TypeIdentifier,Guid("2EE1E9FA-0AFE-4348-A89F-ED9CB45C99CF"),DefaultMember("Name"), ComImport]
    public interface DTE2 : EnvDTE._DTE
    {
        /// <summary>
        /// This is part of EnvDTE automation model.
        /// Please see: http://msdn.microsoft.com/en-us/library/envdte._dte_members.aspx
        /// </summary>    
        EnvDTE.Solution Solution { [DispId(209)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
