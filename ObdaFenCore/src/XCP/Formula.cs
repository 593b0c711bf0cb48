using System;

namespace ObdaFen.Core.XCP
{
    /// <summary>FORMULA of a compute method: the expression and its optional inverse (FORMULA_INV).</summary>
    [Serializable]
    public class Formula
    {
        public string Expression { get; private set; }
        public string Inverse { get; set; }

        public Formula(string expression)
        {
            Expression = expression;
        }
    }
}
