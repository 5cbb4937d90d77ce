using System.Xml;

namespace QuasaRia.Core.Xml
{
    /// <summary>
    /// Reads through another reader, giving attribute values that name the modern runtime's core
    /// assembly (System.Private.CoreLib) with the name every runtime resolves (mscorlib), so a
    /// DataTable schema written on one runtime can be read on another.
    /// </summary>
    public class SystemAssemblyTransformingXmlReader : XmlReader
    {
        private const string ModernCoreAssembly = "System.Private.CoreLib";
        private const string PortableCoreAssembly = "mscorlib";

        private readonly XmlReader reader;

        public SystemAssemblyTransformingXmlReader(XmlReader reader)
        {
            this.reader = reader;
        }

        public override string Value => this.reader.NodeType == XmlNodeType.Attribute ? Transform(this.reader.Value) : this.reader.Value;

        public override string GetAttribute(int i) => Transform(this.reader.GetAttribute(i));

        public override string GetAttribute(string name) => Transform(this.reader.GetAttribute(name));

        public override string GetAttribute(string name, string namespaceURI) => Transform(this.reader.GetAttribute(name, namespaceURI));

        public override int AttributeCount => this.reader.AttributeCount;

        public override string BaseURI => this.reader.BaseURI;

        public override int Depth => this.reader.Depth;

        public override bool EOF => this.reader.EOF;

        public override bool IsEmptyElement => this.reader.IsEmptyElement;

        public override string LocalName => this.reader.LocalName;

        public override string NamespaceURI => this.reader.NamespaceURI;

        public override XmlNameTable NameTable => this.reader.NameTable;

        public override XmlNodeType NodeType => this.reader.NodeType;

        public override string Prefix => this.reader.Prefix;

        public override ReadState ReadState => this.reader.ReadState;

        public override string LookupNamespace(string prefix) => this.reader.LookupNamespace(prefix);

        public override bool MoveToAttribute(string name) => this.reader.MoveToAttribute(name);

        public override bool MoveToAttribute(string name, string ns) => this.reader.MoveToAttribute(name, ns);

        public override bool MoveToElement() => this.reader.MoveToElement();

        public override bool MoveToFirstAttribute() => this.reader.MoveToFirstAttribute();

        public override bool MoveToNextAttribute() => this.reader.MoveToNextAttribute();

        public override bool Read() => this.reader.Read();

        public override bool ReadAttributeValue() => this.reader.ReadAttributeValue();

        public override void ResolveEntity() => this.reader.ResolveEntity();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.reader.Dispose();
            }

            base.Dispose(disposing);
        }

        private static string Transform(string value)
        {
            return value?.Replace(ModernCoreAssembly, PortableCoreAssembly);
        }
    }
}
