using System.Xml;

namespace melvimex
{
	/// <summary>
	/// Writes the project XML: each beginNode opens an element, writeAttribute adds to the open
	/// element, and endNode closes it.
	/// </summary>
	public class ProjectWriter
	{
		XmlWriter writer;

		public ProjectWriter(XmlWriter xml_writer)
		{
			writer = xml_writer;
		}

		public void beginNode(string name)
		{
			writer.WriteStartElement(name);
		}

		public void writeAttribute(string name, string value)
		{
			writer.WriteAttributeString(name, value);
		}

		public void endNode()
		{
			writer.WriteEndElement();
		}
	}
}
