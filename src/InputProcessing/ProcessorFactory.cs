using System;
using System.Collections.Generic;
using MelnoTec.SpellSharp.InputProcessing.Processors;

namespace MelnoTec.SpellSharp.InputProcessing
{
    /// <summary>
    /// Creates and returns <see cref="IProcessor"/> instances.
    /// </summary>
    public static class ProcessorFactory
    {
        #region Fields
        /// <summary>
        /// Built once when the class is first used; each entry makes a new processor per call, so
        /// callers never share a processor instance.
        /// </summary>
        private static readonly Dictionary<ProcessorType, Func<IProcessor>> processorTypeToFactoryMethodTable = InitializeTable();
        #endregion

        #region Internal methods
        private static Dictionary<ProcessorType, Func<IProcessor>> InitializeTable()
        {
            return new Dictionary<ProcessorType, Func<IProcessor>>
                       {
                           { ProcessorType.Unknown, () => { return new NullProcessor(); } },
                           { ProcessorType.CSharp, () => { return new CSharpProcessor(); } },
                           { ProcessorType.DotNetNaming, () => { return new DotNetNamingProcessor(); } },
                           { ProcessorType.Text, () => { return new TextProcessor(); } },
                           { ProcessorType.TSql, () => { return new TSqlProcessor(); } },
                           { ProcessorType.XmlFragment, () => { return new XmlFragmentProcessor(); } }
                       };
        }
        #endregion

        /// <summary>
        /// Creates and returns instance of <see cref="IProcessor"/> of exact type determined by parameter <paramref name="processorType"/>.
        /// </summary>
        /// <param name="processorType">Describes what concrete <see cref="IProcessor"/> implementation type to create and return.</param>
        /// <returns><see cref="IProcessor"/> instance of type <paramref name="processorType"/>.</returns>
        public static IProcessor Create(ProcessorType processorType)
        {
            // A processor type with no entry here throws KeyNotFoundException, so each new
            // ProcessorType value needs a line in this table.
            Func<IProcessor> factoryMethod = processorTypeToFactoryMethodTable[processorType];

            return factoryMethod();
        }
    }
}
