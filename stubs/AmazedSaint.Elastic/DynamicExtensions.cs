// Stand-in for the XElement extension of the AmazedSaint ElasticObject library that ReporterState.cs
// (SendErrorReport) calls: XElement.ToElastic().
using System.Xml.Linq;
using AmazedSaint.Elastic.Lib;

namespace AmazedSaint.Elastic
{
    public static class DynamicExtensions
    {
        /// <summary>
        /// Gives an ElasticObject with one member per child element, its value the element's text.
        /// </summary>
        public static dynamic ToElastic(this XElement element)
        {
            ElasticObject result = new ElasticObject();
            foreach (XElement child in element.Elements())
                result.SetMember(child.Name.LocalName, child.Value);
            return result;
        }
    }
}
