/*
 * Checks AudioPacket.fadeInOut against traced sample values, the optional-data node an Element
 * writes and reads back, and MessageTable lookups. OptionalDataElement fills the optional table
 * from its own dictionary and writes only that node as an XML fragment.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xunit;

namespace melvimex.Tests
{
	public class VocabularyTests
	{
		// An element with optional data and no resources of its own.
		class OptionalDataElement : Element
		{
			public Dictionary<string, string> data = new Dictionary<string, string>();

			protected override void saveOptionalData(Dictionary<string, string> table)
			{
				// The test's expectations show that writeOptionalData writes nothing at all while
				// this table stays empty.
				foreach (var kv in data) table.Add(kv.Key, kv.Value);
			}

			public string writeOptional()
			{
				StringWriter xml = new StringWriter();
				// Writing a fragment with no declaration makes empty output exactly "" and lets
				// the node be read on its own.
				using (XmlWriter w = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
				{
					writeOptionalData(new ProjectWriter(w));
				}
				return xml.ToString();
			}

			public override void ControlInstanceResource(DrawSchedule schd, AudioSetting setting) { }
			public override void ClearInstanceResource() { }
			public override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting) { }
			public override void OnClearInstanceResource() { }
			public override bool isResourceReady(DrawSchedule schd) { return true; }
			public override bool isReadyToDraw(DrawSchedule schd) { return true; }
			public override object deepCopy() { return null; }
			public override void save(ProjectWriter writer) { }
		}

		[Fact]
		public void FadeInOutRampsTheVolumeAcrossThePacket()
		{
			AudioPacket packet = new AudioPacket(4, 2, 48000);
			for (int i = 0; i < packet.samples.Length; i++) packet.samples[i] = 1000;

			// Frames 0-1 fade in from 0 to 1, frames 2-3 fade out from 1 to 0.
			packet.fadeInOut(0.0, 1.0, 1.0, 0.0, 2, 2);
			// Trace with 4 stereo frames: the fade-in volumes are 0 and 0.5 and the fade-out
			// volumes 1 and 0.5, so each step starts at the start volume and moves by (end -
			// start) / count without reaching the end volume.
			Assert.Equal(new[] { 0, 0, 500, 500, 1000, 1000, 500, 500 }, packet.samples);

			// Between the two fades the fade-in's end volume holds.
			AudioPacket held = new AudioPacket(3, 1, 48000);
			held.samples = new[] { 1000, 1000, 1000 };
			// With no fade-in frames and a fade-out from 0.5 to 0.5 over all 3 frames, every
			// sample is halved to 500.
			held.fadeInOut(0.5, 0.5, 0.5, 0.5, 0, 3);
			Assert.Equal(new[] { 500, 500, 500 }, held.samples);
		}

		[Fact]
		public void OptionalNodeIsWrittenAndReadBack()
		{
			OptionalDataElement element = new OptionalDataElement();
			Assert.Equal("", element.writeOptional());	// no data, no node

			element.data["Speed"] = "1.5";
			element.data["Uri"] = "c:\\a b.avi";
			string xml = element.writeOptional();
			using (XmlReader r = XmlReader.Create(new StringReader(xml)))
			{
				r.MoveToContent();
				// The table must equal the written dictionary, including a value that holds a
				// space and a backslash.
				Dictionary<string, string> table = Element.loadOptionalData(r);
				Assert.Equal(element.data, table);
			}
		}

		[Fact]
		public void MessageTableReadsTheShippedTexts()
		{
			Assert.Equal("Timeline", MessageTable.get("textTimeline"));
			// An unknown key comes back as the key itself rather than null.
			Assert.Equal("noSuchKey", MessageTable.get("noSuchKey"));
		}
	}
}
