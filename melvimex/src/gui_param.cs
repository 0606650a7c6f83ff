/*
 * Defines parameter objects for text, template choice, combo box, radio button, check box and a
 * drawn line. Each one builds on ParamBase with a non-animated value and a keyframe list. Each
 * kind except the line writes one XML element named after its class. That element carries Name,
 * CharCode, Enable, Animated and ValueNotAnimated attributes, with the keyframes as child
 * elements, and load reads the same shape back. setValue copies state from another instance of the
 * same class, and deepCopy starts from MemberwiseClone. The combo and radio kinds translate stored
 * keys to display text through a sorted key-to-text table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Bitmap = System.Drawing.Bitmap;
using INI = System.Collections.Generic.KeyValuePair<string, string>;
using DefINIs = System.Collections.Generic.SortedList<string, string>;
using ITEM = System.Collections.Generic.KeyValuePair<long, int>;
using ITEMs = System.Collections.Generic.SortedList<long, int>;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;

namespace melvimex
{
	/// <summary>
	/// Free-text parameter with no item table; its value is whatever string was set or loaded.
	/// </summary>
	public class ParamString : ParamBase<string>
	{
		// 読み込み用
		public ParamString()
			: this("", "", "")
		{
		}

		public ParamString(string name, string code, string default_val)
			: base(name, code, default_val)
		{
			// The base constructor gets the original string, then default and current value are
			// replaced by a separate copy; a null default_val makes string.Copy throw
			// ArgumentNullException.
			string defaultCopy = string.Copy(default_val);
			base.DefaultValue = defaultCopy;
			base.ValueNotAnimated = defaultCopy;
		}

		public ParamString(string name, string code, string default_val, [MarshalAs(UnmanagedType.U1)] bool is_visible)
			: base(name, code, default_val, is_visible)
		{
			string defaultCopy = string.Copy(default_val);
			base.DefaultValue = defaultCopy;
			base.ValueNotAnimated = defaultCopy;
		}

		public ParamString(string name, string code, string default_val, string group_name)
			: base(name, code, default_val, group_name)
		{
			string defaultCopy = string.Copy(default_val);
			base.DefaultValue = defaultCopy;
			base.ValueNotAnimated = defaultCopy;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsSameValue(string a, string b)
		{
			// Uses string.CompareTo, a culture-sensitive comparison rather than an ordinal one; a
			// null a throws NullReferenceException, while a null b compares as unequal.
			return a.CompareTo(b) == 0;
		}

		public override object deepCopy()
		{
			// MemberwiseClone leaves the clone pointing at the same string instances, so both
			// strings are replaced with fresh copies before the keyframes are handled.
			ParamString ret = (ParamString)base.MemberwiseClone();
			ret.DefaultValue = string.Copy(base.DefaultValue);
			ret.ValueNotAnimated = string.Copy(base.ValueNotAnimated);
			CopyKeyframe(ret, this);
			return ret;
		}

		public override void save(ProjectWriter writer)
		{
			// The element written here is the one load expects: Enable and Animated go out through
			// bool.ToString as "True" or "False", which bool.Parse accepts on the way back.
			writer.beginNode("ParamString");
			writer.writeAttribute("Name", base.Name);
			writer.writeAttribute("CharCode", base.CharCode);
			writer.writeAttribute("Enable", base.Enable.ToString());
			writer.writeAttribute("Animated", base.Animated.ToString());
			writer.writeAttribute("ValueNotAnimated", base.ValueNotAnimated);
			foreach (IParamKeyframe<string> item in base.PrivateKeyframeList)
			{
				item.save(writer);
			}
			writer.endNode();
		}

		public override void load(System.Xml.XmlReader reader)
		{
			// A reader not on a ParamString start element only triggers the assert; attribute
			// reading still continues from the current node.
			if (!(reader.Name == "ParamString") || reader.NodeType != System.Xml.XmlNodeType.Element)
			{
				global::melvimex.Debug.Assert(false);
			}
			// Each attribute is applied only when present, so a missing one keeps the value the
			// object already held, such as the constructor default.
			string nameAttribute = reader.GetAttribute("Name");
			if (null != nameAttribute)
			{
				base.Name = nameAttribute;
			}
			string charCodeAttribute = reader.GetAttribute("CharCode");
			if (null != charCodeAttribute)
			{
				base.CharCode = charCodeAttribute;
			}
			string enableAttribute = reader.GetAttribute("Enable");
			if (null != enableAttribute)
			{
				// bool.Parse accepts True or False in any letter case and throws FormatException
				// for other text.
				base.Enable = bool.Parse(enableAttribute);
			}
			string animatedAttribute = reader.GetAttribute("Animated");
			if (null != animatedAttribute)
			{
				base.Animated = bool.Parse(animatedAttribute);
			}
			string valueAttribute = reader.GetAttribute("ValueNotAnimated");
			if (null != valueAttribute)
			{
				base.ValueNotAnimated = valueAttribute;
			}
			// An empty element has no children and no end tag, so nothing more is read and the
			// reader stays on the start element.
			if (!reader.IsEmptyElement)
			{
				// The start element's depth is the boundary: keyframe children sit deeper, and the
				// loop ends at the matching end tag at this depth or when the reader runs out.
				int depth = reader.Depth;
				if (reader.Read())
				{
					do
					{
						if (reader.NodeType == System.Xml.XmlNodeType.Element)
						{
							// Every child element is passed to LoadKeyframe; a null result is
							// skipped instead of being added.
							IParamKeyframe<string> keyframe = ParamKeyframeLoad.LoadKeyframe<string>(reader);
							if (keyframe != null)
							{
								base.PrivateKeyframeList.Add(keyframe);
							}
						}
						else if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == "ParamString" && reader.Depth == depth)
						{
							break;
						}
					}
					while (reader.Depth > depth && reader.Read());
				}
			}
		}

		public override void setValue(IParam _src)
		{
			// A null source passes the cast and is ignored; a source of another IParam type makes
			// the cast throw InvalidCastException.
			ParamString paramString = (ParamString)_src;
			if (paramString != null)
			{
				base.Enable = paramString.Enable;
				base.Animated = paramString.Animated;
				base.ValueNotAnimated = paramString.ValueNotAnimated;
				// Clearing first means the result holds only the source's keyframes, re-added one
				// at a time through AddKeyframe rather than the direct list Add used by load.
				base.PrivateKeyframeList.Clear();
				foreach (IParamKeyframe<string> keyframe in paramString.KeyframeList)
				{
					base.AddKeyframe(keyframe);
				}
			}
		}
	}

	/// <summary>
	/// A struct, so a copied ParamTemplate or any copy of this value keeps its own independent
	/// mode.
	/// </summary>
	public struct TemplateViewMode
	{
		private TemplateViewModeList currentMode;

		public void reset()
		{
			currentMode = TemplateViewModeList.Default;
		}

		/// <summary>
		/// Cycles Default, then FlipHorizontal, then FlipVertical, then back to Default; any other
		/// stored value also goes to Default.
		/// </summary>
		public void next()
		{
			TemplateViewModeList templateViewModeList = currentMode;
			if (templateViewModeList == TemplateViewModeList.Default)
			{
				currentMode = TemplateViewModeList.FlipHorizontal;
				return;
			}
			if (templateViewModeList == TemplateViewModeList.FlipHorizontal)
			{
				currentMode = TemplateViewModeList.FlipVertical;
				return;
			}
			currentMode = TemplateViewModeList.Default;
		}

		/// <summary>
		/// Matches the exact, case-sensitive enum names produced by ToString; null or unknown text
		/// yields Default, so a bad ViewMode attribute never fails a load.
		/// </summary>
		public static TemplateViewModeList convListStringToViewMode(string str)
		{
			TemplateViewModeList result;
			if (str == TemplateViewModeList.Default.ToString())
			{
				result = TemplateViewModeList.Default;
			}
			else if (str == TemplateViewModeList.FlipHorizontal.ToString())
			{
				result = TemplateViewModeList.FlipHorizontal;
			}
			else
			{
				result = ((str == TemplateViewModeList.FlipVertical.ToString()) ? TemplateViewModeList.FlipVertical : TemplateViewModeList.Default);
			}
			return result;
		}

		public TemplateViewModeList mode
		{
			get
			{
				return currentMode;
			}
			set
			{
				currentMode = value;
			}
		}
	}

	/// <summary>
	/// Plain data holder for one entry of a template list; nothing in these classes reads its
	/// fields.
	/// </summary>
	public class ParamTemplateListElement
	{
		public string itemName;

		public string itemGroup;

		public string itemTips;

		public object itemOptionalData;
	}

	/// <summary>
	/// String parameter whose value names the chosen template; it also tracks whether that choice
	/// changed and how the template is flipped.
	/// </summary>
	public class ParamTemplate : ParamBase<string>
	{
		private List<ParamTemplateListElement> templateList;

		private bool textTemplate;

		private bool tabCtrlUsed;

		private bool paramNameShown;

		/// <summary>
		/// Null until selectedXamlName is first assigned; afterwards it holds the value that
		/// selectedXamlChanged compares against.
		/// </summary>
		private string previousXamlName;

		/// <summary>
		/// Public struct field, so changes must be made on the field itself (viewMode.next());
		/// calling next on a copy leaves this one unchanged.
		/// </summary>
		public TemplateViewMode viewMode;

		// 読み込み用（テンプレート一覧は持たない）
		public ParamTemplate()
			: this("", "", null, "")
		{
		}

		public ParamTemplate(string name, string code, List<ParamTemplateListElement> list, string default_value)
			: base(name, code, default_value)
		{
			// The list reference is stored as given, not copied; the loading constructor passes
			// null, so list is null on instances built that way.
			templateList = list;
			textTemplate = false;
			tabCtrlUsed = false;
			paramNameShown = true;
		}

		public ParamTemplate(string name, string code, List<ParamTemplateListElement> list, string default_value, string group, [MarshalAs(UnmanagedType.U1)] bool show_paramName, [MarshalAs(UnmanagedType.U1)] bool is_expanded)
			: base(name, code, default_value, group)
		{
			base.IsExpanded = is_expanded;
			templateList = list;
			textTemplate = false;
			tabCtrlUsed = false;
			paramNameShown = show_paramName;
		}

		public ParamTemplate(string name, string code, List<ParamTemplateListElement> list, string default_value, string group)
			: base(name, code, default_value, group)
		{
			templateList = list;
			textTemplate = false;
			tabCtrlUsed = false;
			paramNameShown = true;
		}

		public ParamTemplate(string name, string code, List<ParamTemplateListElement> list, string default_value, [MarshalAs(UnmanagedType.U1)] bool is_textTemplate, [MarshalAs(UnmanagedType.U1)] bool using_tabCtrl, [MarshalAs(UnmanagedType.U1)] bool show_paramName, string group)
			: base(name, code, default_value, group)
		{
			templateList = list;
			textTemplate = is_textTemplate;
			tabCtrlUsed = using_tabCtrl;
			paramNameShown = show_paramName;
		}

		public List<ParamTemplateListElement> list
		{
			get
			{
				return templateList;
			}
		}

		public bool isTextTemplate
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return textTemplate;
			}
		}

		public bool usingTabCtrl
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return tabCtrlUsed;
			}
		}

		public bool showParamName
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return paramNameShown;
			}
		}

		/// <summary>
		/// The setter saves the old value into previousXamlName before replacing it, which arms
		/// selectedXamlChanged.
		/// </summary>
		public string selectedXamlName
		{
			get
			{
				return base.ValueNotAnimated;
			}
			set
			{
				previousXamlName = base.ValueNotAnimated;
				base.ValueNotAnimated = value;
			}
		}

		/// <summary>
		/// Reading this has a side effect. With value "A" and selectedXamlName set to "B", the
		/// first read sees "A" against "B", returns true and stores "B"; a second read returns
		/// false. Before any set it always returns false.
		/// </summary>
		public bool selectedXamlChanged
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				if (previousXamlName == null)
				{
					return false;
				}
				bool result = false;
				if (previousXamlName.CompareTo(base.ValueNotAnimated) != 0)
				{
					result = true;
					previousXamlName = base.ValueNotAnimated;
				}
				return result;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsSameValue(string a, string b)
		{
			return a.CompareTo(b) == 0;
		}

		public override object deepCopy()
		{
			// The clone shares templateList with the original, and the viewMode struct is copied
			// by value.
			ParamTemplate ret = (ParamTemplate)base.MemberwiseClone();
			CopyKeyframe(ret, this);
			return ret;
		}

		public override void save(ProjectWriter writer)
		{
			writer.beginNode("ParamTemplate");
			writer.writeAttribute("Name", base.Name);
			writer.writeAttribute("CharCode", base.CharCode);
			writer.writeAttribute("Enable", base.Enable.ToString());
			writer.writeAttribute("Animated", base.Animated.ToString());
			writer.writeAttribute("ValueNotAnimated", base.ValueNotAnimated);
			// Written with the enum's ToString name, the form convListStringToViewMode matches on
			// load.
			writer.writeAttribute("ViewMode", viewMode.mode.ToString());
			foreach (IParamKeyframe<string> item in base.PrivateKeyframeList)
			{
				item.save(writer);
			}
			writer.endNode();
		}

		public override void load(System.Xml.XmlReader reader)
		{
			if (!(reader.Name == "ParamTemplate") || reader.NodeType != System.Xml.XmlNodeType.Element)
			{
				global::melvimex.Debug.Assert(false);
			}
			string nameAttribute = reader.GetAttribute("Name");
			if (null != nameAttribute)
			{
				base.Name = nameAttribute;
			}
			string charCodeAttribute = reader.GetAttribute("CharCode");
			if (null != charCodeAttribute)
			{
				base.CharCode = charCodeAttribute;
			}
			string enableAttribute = reader.GetAttribute("Enable");
			if (null != enableAttribute)
			{
				base.Enable = bool.Parse(enableAttribute);
			}
			string animatedAttribute = reader.GetAttribute("Animated");
			if (null != animatedAttribute)
			{
				base.Animated = bool.Parse(animatedAttribute);
			}
			string valueAttribute = reader.GetAttribute("ValueNotAnimated");
			if (null != valueAttribute)
			{
				// Assigning the base property skips the selectedXamlName setter, so loading does
				// not update previousXamlName.
				base.ValueNotAnimated = valueAttribute;
			}
			string viewModeAttribute = reader.GetAttribute("ViewMode");
			if (null != viewModeAttribute)
			{
				// The struct field is changed in place through its mode setter, so the stored mode
				// really changes.
				viewMode.mode = TemplateViewMode.convListStringToViewMode(viewModeAttribute);
			}
			if (!reader.IsEmptyElement)
			{
				int depth = reader.Depth;
				if (reader.Read())
				{
					do
					{
						if (reader.NodeType == System.Xml.XmlNodeType.Element)
						{
							IParamKeyframe<string> keyframe = ParamKeyframeLoad.LoadKeyframe<string>(reader);
							if (keyframe != null)
							{
								base.PrivateKeyframeList.Add(keyframe);
							}
						}
						else if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == "ParamTemplate" && reader.Depth == depth)
						{
							break;
						}
					}
					while (reader.Depth > depth && reader.Read());
				}
			}
		}

		public override void setValue(IParam _src)
		{
			// Same copy rules as ParamString.setValue, plus the view mode; the template list
			// itself is not copied.
			ParamTemplate paramTemplate = (ParamTemplate)_src;
			if (paramTemplate != null)
			{
				base.Enable = paramTemplate.Enable;
				base.Animated = paramTemplate.Animated;
				base.ValueNotAnimated = paramTemplate.ValueNotAnimated;
				viewMode.mode = paramTemplate.viewMode.mode;
				base.PrivateKeyframeList.Clear();
				foreach (IParamKeyframe<string> keyframe in paramTemplate.KeyframeList)
				{
					base.AddKeyframe(keyframe);
				}
			}
		}
	}

	/// <summary>
	/// String parameter whose value must be one of the keys in a key-to-text table; it raises
	/// onChanged when its value changes and onDropDownClosed on request.
	/// </summary>
	public class ParamComboBox : ParamBase<string>, IDisposable
	{
		/// <summary>
		/// Keys are the stored values and Values are the display texts; the table reference is
		/// shared with whoever passed it in.
		/// </summary>
		private DefINIs items;

		private ComboBoxChangedEventHandler changedHandler;

		private ComboBoxChangedEventHandler dropDownClosedHandler;

		// 読み込み用（項目は持たない）
		public ParamComboBox()
			: this("", "", "", new DefINIs())
		{
		}

		/// <summary>
		/// The loading constructor passes an empty table, so on such an instance setValue falls
		/// back to "" for every value.
		/// </summary>
		public ParamComboBox(string name, string code, string default_value, DefINIs item)
			: base(name, code, default_value)
		{
			items = item;
		}

		public ParamComboBox(string name, string code, string default_value, DefINIs item, string group)
			: base(name, code, default_value, group)
		{
			items = item;
		}

		private void initialize()
		{
		}

		public virtual void updateValue(string key, string val)
		{
			// The indexer adds the key if it is absent and replaces the text if it exists; a null
			// key throws ArgumentNullException.
			items[key] = val;
		}

		public virtual int indexOfValue(string val)
		{
			// Linear search by display text; returns -1 if no entry matches.
			return items.IndexOfValue(val);
		}

		public virtual int indexOfKey(string key)
		{
			// Binary search on the sorted keys; returns -1 for a missing key.
			return items.IndexOfKey(key);
		}

		/// <summary>
		/// Builds a new list on each read, holding the display texts in key order, so changes to
		/// the returned list do not touch items.
		/// </summary>
		public List<string> paramItem
		{
			get
			{
				List<string> result = new List<string>();
				foreach (string value in items.Values)
				{
					result.Add(value);
				}
				return result;
			}
		}

		public override string ValueNotAnimated
		{
			get
			{
				return base.ValueNotAnimated;
			}
			set
			{
				// The != operator compares strings ordinally, and the handler runs only when the
				// value really changes, so setting the same value twice raises one event.
				if (base.ValueNotAnimated != value)
				{
					base.ValueNotAnimated = value;
					// Copying the delegate to a local first means a handler removed between the
					// null check and the call cannot cause a call on null.
					ComboBoxChangedEventHandler comboBoxChangedEventHandler = changedHandler;
					if (comboBoxChangedEventHandler != null)
					{
						comboBoxChangedEventHandler(this);
					}
				}
			}
		}

		/// <summary>
		/// Public way to fire onDropDownClosed; it behaves the same as raise_onDropDownClosed.
		/// </summary>
		public void comitDropDownClosed()
		{
			ComboBoxChangedEventHandler comboBoxChangedEventHandler = dropDownClosedHandler;
			if (comboBoxChangedEventHandler != null)
			{
				comboBoxChangedEventHandler(this);
			}
		}

		public event ComboBoxChangedEventHandler onChanged
		{
			// Synchronized locks on this instance, so concurrent add and remove calls do not lose
			// subscribers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				changedHandler = (ComboBoxChangedEventHandler)global::System.Delegate.Combine(changedHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				changedHandler = (ComboBoxChangedEventHandler)global::System.Delegate.Remove(changedHandler, value);
			}
		}

		[SpecialName]
		protected void raise_onChanged(ParamComboBox sender)
		{
			ComboBoxChangedEventHandler comboBoxChangedEventHandler = changedHandler;
			if (comboBoxChangedEventHandler != null)
			{
				comboBoxChangedEventHandler(sender);
			}
		}

		public event ComboBoxChangedEventHandler onDropDownClosed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				dropDownClosedHandler = (ComboBoxChangedEventHandler)global::System.Delegate.Combine(dropDownClosedHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				dropDownClosedHandler = (ComboBoxChangedEventHandler)global::System.Delegate.Remove(dropDownClosedHandler, value);
			}
		}

		[SpecialName]
		protected void raise_onDropDownClosed(ParamComboBox sender)
		{
			ComboBoxChangedEventHandler comboBoxChangedEventHandler = dropDownClosedHandler;
			if (comboBoxChangedEventHandler != null)
			{
				comboBoxChangedEventHandler(sender);
			}
		}

		public string convertKeyToItem(string key)
		{
			// Returns the display text for a stored key, or null if the key is absent; a null key
			// throws ArgumentNullException.
			if (items.ContainsKey(key))
			{
				return items[key];
			}
			return null;
		}

		public string convertItemToKey(string item)
		{
			// Linear scan in key order that returns the first key whose text compares equal, or
			// null if there is none.
			foreach (INI entry in items)
			{
				if (entry.Value.CompareTo(item) == 0)
				{
					return entry.Key;
				}
			}
			return null;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsSameValue(string a, string b)
		{
			return a.CompareTo(b) == 0;
		}

		public override object deepCopy()
		{
			// MemberwiseClone also copies both handler fields and the items reference, so the
			// clone keeps the original's subscribers and shares its table.
			ParamComboBox ret = (ParamComboBox)base.MemberwiseClone();
			CopyKeyframe(ret, this);
			return ret;
		}

		public override void save(ProjectWriter writer)
		{
			writer.beginNode("ParamComboBox");
			writer.writeAttribute("Name", base.Name);
			writer.writeAttribute("CharCode", base.CharCode);
			writer.writeAttribute("Enable", base.Enable.ToString());
			writer.writeAttribute("Animated", base.Animated.ToString());
			writer.writeAttribute("ValueNotAnimated", base.ValueNotAnimated);
			foreach (IParamKeyframe<string> item in base.PrivateKeyframeList)
			{
				item.save(writer);
			}
			writer.endNode();
		}

		public override void load(System.Xml.XmlReader reader)
		{
			if (!(reader.Name == "ParamComboBox") || reader.NodeType != System.Xml.XmlNodeType.Element)
			{
				global::melvimex.Debug.Assert(false);
			}
			string nameAttribute = reader.GetAttribute("Name");
			if (null != nameAttribute)
			{
				base.Name = nameAttribute;
			}
			string charCodeAttribute = reader.GetAttribute("CharCode");
			if (null != charCodeAttribute)
			{
				base.CharCode = charCodeAttribute;
			}
			string enableAttribute = reader.GetAttribute("Enable");
			if (null != enableAttribute)
			{
				base.Enable = bool.Parse(enableAttribute);
			}
			string animatedAttribute = reader.GetAttribute("Animated");
			if (null != animatedAttribute)
			{
				base.Animated = bool.Parse(animatedAttribute);
			}
			string valueAttribute = reader.GetAttribute("ValueNotAnimated");
			if (null != valueAttribute)
			{
				// The overriding setter is used here, unlike in the other classes, so loading a
				// different value raises onChanged.
				ValueNotAnimated = valueAttribute;
			}
			if (!reader.IsEmptyElement)
			{
				int depth = reader.Depth;
				if (reader.Read())
				{
					do
					{
						if (reader.NodeType == System.Xml.XmlNodeType.Element)
						{
							IParamKeyframe<string> keyframe = ParamKeyframeLoad.LoadKeyframe<string>(reader);
							if (keyframe != null)
							{
								base.PrivateKeyframeList.Add(keyframe);
							}
						}
						else if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == "ParamComboBox" && reader.Depth == depth)
						{
							break;
						}
					}
					while (reader.Depth > depth && reader.Read());
				}
			}
		}

		public override void setValue(IParam _src)
		{
			ParamComboBox paramComboBox = (ParamComboBox)_src;
			if (paramComboBox != null)
			{
				base.Enable = paramComboBox.Enable;
				base.Animated = paramComboBox.Animated;
				// The value is copied through the raising setter first and then checked against
				// this object's own table, which can raise onChanged twice.
				ValueNotAnimated = paramComboBox.ValueNotAnimated;
				// A value missing from items falls back to the smallest key. With keys "a" and "b"
				// and a source value "z", IndexOfKey gives -1 and the value becomes "a"; with no
				// items it becomes "". A null value makes IndexOfKey throw ArgumentNullException.
				if (-1 == items.IndexOfKey(ValueNotAnimated))
				{
					if (items.Count > 0)
					{
						ValueNotAnimated = items.Keys[0];
					}
					else
					{
						ValueNotAnimated = "";
					}
				}
				base.PrivateKeyframeList.Clear();
				foreach (IParamKeyframe<string> keyframe in paramComboBox.KeyframeList)
				{
					// Each keyframe value gets the same fallback, by assigning keyframe.Value,
					// before the keyframe is added.
					if (-1 == items.IndexOfKey(keyframe.Value))
					{
						if (items.Count > 0)
						{
							keyframe.Value = items.Keys[0];
						}
						else
						{
							keyframe.Value = "";
						}
					}
					base.AddKeyframe(keyframe);
				}
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}

		public void Dispose()
		{
			// The virtual overload is empty, so disposing releases nothing in this class itself.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// Like ParamComboBox but without change events, and without checking values against items in
	/// setValue.
	/// </summary>
	public class ParamRadioButton : ParamBase<string>, IDisposable
	{
		private DefINIs items;

		// 読み込み用（項目は持たない）
		public ParamRadioButton()
			: this("", "", "", new DefINIs())
		{
		}

		public ParamRadioButton(string name, string code, string default_value, DefINIs item)
			: base(name, code, default_value)
		{
			items = item;
		}

		public ParamRadioButton(string name, string code, string default_value, DefINIs item, [MarshalAs(UnmanagedType.U1)] bool is_visible)
			: base(name, code, default_value, is_visible)
		{
			items = item;
		}

		private void initialize()
		{
		}

		public List<string> paramItem
		{
			get
			{
				List<string> result = new List<string>();
				foreach (string value in items.Values)
				{
					result.Add(value);
				}
				return result;
			}
		}

		/// <summary>
		/// The override only passes the value through, with no change check or event.
		/// </summary>
		public override string ValueNotAnimated
		{
			get
			{
				return base.ValueNotAnimated;
			}
			set
			{
				base.ValueNotAnimated = value;
			}
		}

		public string convertKeyToItem(string key)
		{
			if (items.ContainsKey(key))
			{
				return items[key];
			}
			return null;
		}

		public string convertItemToKey(string item)
		{
			foreach (INI entry in items)
			{
				if (entry.Value.CompareTo(item) == 0)
				{
					return entry.Key;
				}
			}
			return null;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsSameValue(string a, string b)
		{
			return a.CompareTo(b) == 0;
		}

		public override object deepCopy()
		{
			ParamRadioButton ret = (ParamRadioButton)base.MemberwiseClone();
			CopyKeyframe(ret, this);
			return ret;
		}

		public override void save(ProjectWriter writer)
		{
			writer.beginNode("ParamRadioButton");
			writer.writeAttribute("Name", base.Name);
			writer.writeAttribute("CharCode", base.CharCode);
			writer.writeAttribute("Enable", base.Enable.ToString());
			writer.writeAttribute("Animated", base.Animated.ToString());
			writer.writeAttribute("ValueNotAnimated", base.ValueNotAnimated);
			foreach (IParamKeyframe<string> item in base.PrivateKeyframeList)
			{
				item.save(writer);
			}
			writer.endNode();
		}

		public override void load(System.Xml.XmlReader reader)
		{
			if (!(reader.Name == "ParamRadioButton") || reader.NodeType != System.Xml.XmlNodeType.Element)
			{
				global::melvimex.Debug.Assert(false);
			}
			string nameAttribute = reader.GetAttribute("Name");
			if (null != nameAttribute)
			{
				base.Name = nameAttribute;
			}
			string charCodeAttribute = reader.GetAttribute("CharCode");
			if (null != charCodeAttribute)
			{
				base.CharCode = charCodeAttribute;
			}
			string enableAttribute = reader.GetAttribute("Enable");
			if (null != enableAttribute)
			{
				base.Enable = bool.Parse(enableAttribute);
			}
			string animatedAttribute = reader.GetAttribute("Animated");
			if (null != animatedAttribute)
			{
				base.Animated = bool.Parse(animatedAttribute);
			}
			string valueAttribute = reader.GetAttribute("ValueNotAnimated");
			if (null != valueAttribute)
			{
				base.ValueNotAnimated = valueAttribute;
			}
			if (!reader.IsEmptyElement)
			{
				int depth = reader.Depth;
				if (reader.Read())
				{
					do
					{
						if (reader.NodeType == System.Xml.XmlNodeType.Element)
						{
							IParamKeyframe<string> keyframe = ParamKeyframeLoad.LoadKeyframe<string>(reader);
							if (keyframe != null)
							{
								base.PrivateKeyframeList.Add(keyframe);
							}
						}
						else if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == "ParamRadioButton" && reader.Depth == depth)
						{
							break;
						}
					}
					while (reader.Depth > depth && reader.Read());
				}
			}
		}

		public override void setValue(IParam _src)
		{
			ParamRadioButton paramRadioButton = (ParamRadioButton)_src;
			if (paramRadioButton != null)
			{
				base.Enable = paramRadioButton.Enable;
				base.Animated = paramRadioButton.Animated;
				// The source value is taken as is, even if it is not a key in this object's items.
				base.ValueNotAnimated = paramRadioButton.ValueNotAnimated;
				base.PrivateKeyframeList.Clear();
				foreach (IParamKeyframe<string> keyframe in paramRadioButton.KeyframeList)
				{
					base.AddKeyframe(keyframe);
				}
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// Boolean parameter that can supply its own texts for the checked and unchecked states.
	/// </summary>
	public class ParamCheckBox : ParamBase<bool>, IDisposable
	{
		/// <summary>
		/// Null when built through the four-argument constructor; only the first two entries are
		/// ever read.
		/// </summary>
		private List<string> itemNames;

		// 読み込み用
		public ParamCheckBox()
			: this("", "", false, "")
		{
		}

		public ParamCheckBox(string name, string code, [MarshalAs(UnmanagedType.U1)] bool default_value, string group)
			: base(name, code, default_value, group)
		{
			itemNames = null;
		}

		public ParamCheckBox(string name, string code, [MarshalAs(UnmanagedType.U1)] bool default_value, List<string> item, string group)
			: base(name, code, default_value, group)
		{
			itemNames = item;
		}

		private void initialize()
		{
		}

		public List<string> paramItem
		{
			get
			{
				return itemNames;
			}
		}

		/// <summary>
		/// With fewer than two names the text is "ON" or "OFF". With names ["Yes","No"], true gives
		/// "Yes" and false gives "No", so index 0 means checked and index 1 means unchecked.
		/// </summary>
		public string checkedName
		{
			get
			{
				List<string> list = itemNames;
				if (list == null || 2 > list.Count)
				{
					if (!ValueNotAnimated)
					{
						return "OFF";
					}
					return "ON";
				}
				if (!ValueNotAnimated)
				{
					return itemNames[1];
				}
				return itemNames[0];
			}
		}

		public override bool ValueNotAnimated
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return base.ValueNotAnimated;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				base.ValueNotAnimated = value;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsSameValue([MarshalAs(UnmanagedType.U1)] bool a, [MarshalAs(UnmanagedType.U1)] bool b)
		{
			return a == b;
		}

		public override object deepCopy()
		{
			ParamCheckBox ret = (ParamCheckBox)base.MemberwiseClone();
			CopyKeyframe(ret, this);
			return ret;
		}

		public override void save(ProjectWriter writer)
		{
			writer.beginNode("ParamCheckBox");
			writer.writeAttribute("Name", base.Name);
			writer.writeAttribute("CharCode", base.CharCode);
			writer.writeAttribute("Enable", base.Enable.ToString());
			writer.writeAttribute("Animated", base.Animated.ToString());
			// Saved as "True" or "False" and read back with bool.Parse in load.
			writer.writeAttribute("ValueNotAnimated", ValueNotAnimated.ToString());
			foreach (IParamKeyframe<bool> item in base.PrivateKeyframeList)
			{
				item.save(writer);
			}
			writer.endNode();
		}

		public override void load(System.Xml.XmlReader reader)
		{
			if (!(reader.Name == "ParamCheckBox") || reader.NodeType != System.Xml.XmlNodeType.Element)
			{
				global::melvimex.Debug.Assert(false);
			}
			string nameAttribute = reader.GetAttribute("Name");
			if (null != nameAttribute)
			{
				base.Name = nameAttribute;
			}
			string charCodeAttribute = reader.GetAttribute("CharCode");
			if (null != charCodeAttribute)
			{
				base.CharCode = charCodeAttribute;
			}
			string enableAttribute = reader.GetAttribute("Enable");
			if (null != enableAttribute)
			{
				base.Enable = bool.Parse(enableAttribute);
			}
			string animatedAttribute = reader.GetAttribute("Animated");
			if (null != animatedAttribute)
			{
				base.Animated = bool.Parse(animatedAttribute);
			}
			string valueAttribute = reader.GetAttribute("ValueNotAnimated");
			if (null != valueAttribute)
			{
				base.ValueNotAnimated = bool.Parse(valueAttribute);
			}
			if (!reader.IsEmptyElement)
			{
				int depth = reader.Depth;
				if (reader.Read())
				{
					do
					{
						if (reader.NodeType == System.Xml.XmlNodeType.Element)
						{
							IParamKeyframe<bool> keyframe = ParamKeyframeLoad.LoadKeyframe<bool>(reader);
							if (keyframe != null)
							{
								base.PrivateKeyframeList.Add(keyframe);
							}
						}
						else if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == "ParamCheckBox" && reader.Depth == depth)
						{
							break;
						}
					}
					while (reader.Depth > depth && reader.Read());
				}
			}
		}

		public override void setValue(IParam _src)
		{
			ParamCheckBox paramCheckBox = (ParamCheckBox)_src;
			if (paramCheckBox != null)
			{
				base.Enable = paramCheckBox.Enable;
				base.Animated = paramCheckBox.Animated;
				base.ValueNotAnimated = paramCheckBox.ValueNotAnimated;
				base.PrivateKeyframeList.Clear();
				foreach (IParamKeyframe<bool> keyframe in paramCheckBox.KeyframeList)
				{
					base.AddKeyframe(keyframe);
				}
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// Display-only parameter that carries a stroke thickness and color; its double value plays no
	/// role.
	/// </summary>
	public class ParamLine : ParamBase<double>, IDisposable
	{
		private double strokeThickness;

		private Color strokeColor;

		//! 区切り線
		public ParamLine()
			: this(1.0)
		{
		}

		/// <summary>
		/// The base gets empty name and code and a value of 0.0; the color is fixed to Gray, and
		/// neither property has a setter.
		/// </summary>
		public ParamLine(double thickness)
			: base("", "", 0.0)
		{
			strokeThickness = thickness;
			strokeColor = System.Windows.Media.Colors.Gray;
		}

		private void initialize()
		{
		}

		public double lineStrokeThickness
		{
			get
			{
				return strokeThickness;
			}
		}

		public Color lineColor
		{
			get
			{
				return strokeColor;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsSameValue(double a, double b)
		{
			// Always true, so no two values are ever treated as different.
			return true;
		}

		public override object deepCopy()
		{
			ParamLine ret = (ParamLine)base.MemberwiseClone();
			CopyKeyframe(ret, this);
			return ret;
		}

		/// <summary>
		/// save, load and setValue do nothing, so a line is neither written to nor restored from a
		/// project, and it never takes state from another instance.
		/// </summary>
		public override void save(ProjectWriter writer)
		{
		}

		public override void load(System.Xml.XmlReader reader)
		{
		}

		public override void setValue(IParam _src)
		{
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
