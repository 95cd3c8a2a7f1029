// Stand-in for Visual Studio's MEF service provider (SVsServiceProvider), which belongs to the
// host. It hands out the automation stand-in for typeof(EnvDTE.DTE) and nothing else.
using System;
using Microsoft.VisualStudio.Shell;

namespace VisualStudioHost
{
    public class ServiceProvider : SVsServiceProvider
    {
        private readonly Dte dte;

        public ServiceProvider(Dte dte)
        {
            this.dte = dte;
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(EnvDTE.DTE) ? dte : null;
        }
    }
}
