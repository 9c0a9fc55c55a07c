// Stand-in for AmazedSaint.Elastic.Lib.ElasticObject / FormatType of the AmazedSaint ElasticObject
// library: only what ErrorReporting.cs (ValsaLix) and ReporterState.cs (SendErrorReport) use.
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;
using System.Xml.Linq;

namespace AmazedSaint.Elastic.Lib
{
    public enum FormatType
    {
        Xml
    }

    /// <summary>
    /// An object whose members are set and read through dynamic. "obj &gt; FormatType.Xml" gives
    /// an XElement with one child element per member, in the order the members were first set.
    /// </summary>
    public class ElasticObject : DynamicObject
    {
        private const string ElementName = "ElasticObject";

        private readonly List<string> names = new List<string>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public ElasticObject()
        {
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            this.SetMember(binder.Name, value);
            return true;
        }

        internal void SetMember(string name, object value)
        {
            if (!this.values.ContainsKey(name))
                this.names.Add(name);
            this.values[name] = value;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return this.values.TryGetValue(binder.Name, out result);
        }

        public override bool TryBinaryOperation(BinaryOperationBinder binder, object arg, out object result)
        {
            if (binder.Operation == ExpressionType.GreaterThan && arg is FormatType && (FormatType)arg == FormatType.Xml)
            {
                result = this.ToXElement();
                return true;
            }
            return base.TryBinaryOperation(binder, arg, out result);
        }

        // XElement writes primitive values with XmlConvert, so numbers do not depend on the culture.
        private XElement ToXElement()
        {
            XElement element = new XElement(ElementName);
            foreach (string name in this.names)
                element.Add(new XElement(name, this.values[name]));
            return element;
        }
    }
}
