/*
 * Holds the editable look of a text effect: its text, alignment, colour, weight, size, font
 * family, style and a rendering-restriction flag. The constructor fills in defaults and picks a
 * font through a chain of fallbacks. Equals compares all these public fields, and deepCopy
 * duplicates them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace melvimex
{
    public sealed class TextProperty
    {
        public TextProperty()
        {

            // Tries Verdana first. Only a NotSupportedException from the converter leads to the
            // fallbacks: the system default font's family name, then the first installed WPF font
            // family.
            FontFamily family = null;
            System.Windows.Media.FontFamilyConverter ffc = new System.Windows.Media.FontFamilyConverter();
            try
            {
                family = (FontFamily)ffc.ConvertFromString("Verdana");
            }
            catch(NotSupportedException nse)
            {
                Debug.Print("Not Supperted Verdana : " + nse.Message);
            }
            if (family == null)
            {
                string f_name = System.Drawing.SystemFonts.DefaultFont.FontFamily.Name;
                family = (FontFamily)ffc.ConvertFromString(f_name);
                if (family == null)
                {
                    IEnumerator<FontFamily> f_ie = Fonts.SystemFontFamilies.GetEnumerator();
                    f_ie.MoveNext();
                    family = f_ie.Current;
                }
            }

            this.textData = MessageTable.get("TextEffectInputText");
            this.alignment = TextAlignment.Center;
            this.color = Colors.Black;
            this.weight = FontWeights.Normal;
            // InitialSize is read at construction, so changing the static field affects only
            // objects created afterwards.
            this.size = InitialSize;
            this.family = family;
            this.style = FontStyles.Normal;
            this.restrictRendering = false;
        }
        public static double InitialSize = 40.0;

        #region Equielity
        /// <summary>
        /// This is a typed overload, not an override of object.Equals. Size and colour use exact
        /// equality, and the text uses culture-aware CompareTo.
        /// </summary>
        public bool Equals(TextProperty that)
        {
            if (that == null)
            {
                return false;
            }
            if(this.textData.CompareTo(that.textData) != 0)
            {
                return false;
            }
            if (!this.alignment.Equals(that.alignment))
            {
                return false;
            }
            if(!this.color.Equals(that.color))
            {
                return false;
            }
            if (!this.weight.Equals(that.weight))
            {
                return false;
            }
            if(!this.size.Equals(that.size))
            {
                return false;
            }
            if (!this.family.Equals(that.family))
            {
                return false;
            }
            if (!this.style.Equals(that.style))
            {
                return false;
            }
            
            return this.restrictRendering == that.restrictRendering;
        }
        #endregion

        /// <summary>
        /// MemberwiseClone copies each field, so the copy shares the same string and FontFamily
        /// instances. Because restrictRendering is cleared, the copy of an object with the flag set
        /// is not Equals to its source.
        /// </summary>
        public TextProperty deepCopy()
        {
            TextProperty p = (TextProperty)this.MemberwiseClone();
            p.restrictRendering = false;
            return p;
        }

        public string textData;
        public TextAlignment alignment;
        public Color color;
        public FontWeight weight;
        public double size;
        public FontFamily family;
        public FontStyle style;

        public bool restrictRendering;
    }
}
