/*
 * Plain settable pair of a data source and its convertible value.
 */
using System;
using ObdaFen.Common.Interfaces;

namespace ObdaFen.Core.Connections
{
    public class TestConnectionSimulatorValue : IDataConnectionValue
    {
        public IDataSource DataSource { get; set; }

        public IConvertible Value { get; set; }
    }
}
