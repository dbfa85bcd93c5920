using Syncfusion.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BeldaZa.Helper
{
    #region Filter
    /// <summary>
    /// The delegate ignores the rows, property name and descriptor, so no value is ever calculated
    /// and Text keeps whatever was assigned to it (empty by default).
    /// </summary>
    class FakeGridSummaryAggregate : ISummaryAggregate
    {
        public string Text { get; set; } = "";

        public Action<System.Collections.IEnumerable, string, PropertyDescriptor> CalculateAggregateFunc()
        {
            return (a, p, d) => { };
        }
    }
    #endregion
}
