/*
 * Renders a text caption into a texture through WPF. The constructor builds the three time-varying
 * settings (template, text property, drop shadow) and registers them as sub-elements. onPreDraw
 * samples them at the next frame's render time into one DrawInfoTag, records which ones differ
 * from the last sample, and passes the tag to renderingThreadFunc when the tag reports a change.
 * DelegateFunc then lays out and renders the element, writes the pixels into the tag's texture and
 * clears isRequested, which lets the next onPreDraw sample again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace melvimex
{
    public sealed partial class XAMLDecoder
    {
        public XAMLDecoder()
        {
            // succeeded turns true only after every step has run; if an earlier step throws, it
            // stays false, so the finally block releases the base resources while the exception
            // still propagates.
            bool succeeded = false;
            try
            {
                Info.Name = "XAMLDecoder";
                Info.Auth = "DravoNia inc.";
                Info.DetailInfo = "caption source by XAML";
                Info.CharCode = "DravoNia.XAMLDecoder";
                Info.MajorVersion = 1;
                Info.MinorVersion = 0;
                Info.BuildVersion = 0;
                info = new TextTemplate();
                textProperty = new TextProperty();
                textDropShadow = new TextDropShadow();
                textTemplateSetting = new TextTemplateSetting(info);
                textPropertySetting = new TextPropertySetting(textProperty);
                textDropShadowSetting = new TextDropShadowSetting(textDropShadow);
                SubElementList.Add(textTemplateSetting);
                SubElementList.Add(textPropertySetting);
                SubElementList.Add(textDropShadowSetting);
                // A new caption takes its template's text color on the first creation.
                isUsedTextEffectTemplatesDefaultColor = true;
                succeeded = true;
            }
            finally
            {
                if (!succeeded)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Takes the settings at the next frame's time. When one of them changed, the caption is
        /// rendered again on the dispatcher and the decoder is not ready until that is done.
        /// </summary>
        public sealed override void onPreDraw(DrawSchedule next_schedule)
        {
            // Nothing is sampled before the instance resources exist, or while an earlier render
            // is still pending; a change made meanwhile is picked up at a later frame.
            if (this.InstanceResourceState != ResourceState.Created || (drawInfo != null && drawInfo.isRequested))
            {
                return;
            }
            TextTemplate tmpl = textTemplateSetting.getSetting(next_schedule.renderTime);
            TextProperty prop = textPropertySetting.getSetting(next_schedule.renderTime);
            TextDropShadow ds = textDropShadowSetting.getSetting(next_schedule.renderTime);
            // The first sample has nothing to compare against, so all three flags are forced on to
            // make sure the first render happens.
            if (drawInfo == null)
            {
                drawInfo = new DrawInfoTag(texture, tmpl, prop, ds, Width, Height);
                drawInfo.isViewChaned = true;
                drawInfo.isTextChanged = true;
                drawInfo.isDropShadowChanged = true;
            }
            else
            {
                // Each flag compares the new sample with the one stored last, and the new sample
                // then replaces it; for example, if only the font size changed, only isTextChanged
                // is true.
                drawInfo.isViewChaned = !tmpl.Equals(drawInfo.tmplSetting);
                drawInfo.isTextChanged = !prop.Equals(drawInfo.propSetting);
                drawInfo.isDropShadowChanged = !ds.Equals(drawInfo.dsSetting);
                drawInfo.tmplSetting = tmpl;
                drawInfo.propSetting = prop;
                drawInfo.dsSetting = ds;
            }
            if (drawInfo.isChanged)
            {
                // isRequested is set before the call so that onPreDraw returns early until
                // DelegateFunc clears it; isReady stays false until the texture holds the new
                // pixels.
                drawInfo.isReady = false;
                drawInfo.isRequested = true;
                renderingThreadFunc(drawInfo);
            }
        }

        /// <summary>
        /// Runs on the dispatcher. Puts the text, its font and drop shadow into the template's
        /// text box (a bare text box when there is no template), renders it at the texture size and
        /// copies the pixels into the texture.
        /// </summary>
        static unsafe object DelegateFunc(object arg)
        {
            DrawInfoTag drawInfo = (DrawInfoTag)arg;
            try
            {
                FrameworkElement element = TextTemplate.loadTextTemplate(drawInfo.tmplSetting.viewName);
                // The text box is found by name inside the template; hasParentBackground records
                // whether a template element exists at all, even one without that text box.
                TextBox textBox = element == null ? null : element.FindName("templateTextBox") as TextBox;
                drawInfo.hasParentBackground = element != null;
                // A transparent, borderless text box takes the text settings instead; it becomes
                // the rendered element only when there is no template.
                if (textBox == null)
                {
                    textBox = new TextBox();
                    textBox.Background = Brushes.Transparent;
                    textBox.BorderThickness = new Thickness(0);
                    if (element == null)
                    {
                        element = textBox;
                    }
                }
                TextProperty prop = drawInfo.propSetting;
                textBox.Text = prop.textData;
                textBox.TextAlignment = prop.alignment;
                textBox.Foreground = new SolidColorBrush(prop.color);
                textBox.FontWeight = prop.weight;
                textBox.FontSize = prop.size;
                textBox.FontFamily = prop.family;
                textBox.FontStyle = prop.style;
                textBox.Effect = drawInfo.dsSetting.getEffect();
                element.Opacity = drawInfo.tmplSetting.opacity;
                TemplateViewModeList mode = drawInfo.tmplSetting.viewMode.mode;
                // Scaling by -1 about the centre (0.5, 0.5) mirrors the element in place; any
                // other mode scales by 1 on both axes.
                element.RenderTransformOrigin = new Point(0.5, 0.5);
                element.RenderTransform = new ScaleTransform(mode == TemplateViewModeList.FlipHorizontal ? -1 : 1, mode == TemplateViewModeList.FlipVertical ? -1 : 1);

                int width = drawInfo.texture.Width;
                int height = drawInfo.texture.Height;
                // The element is hosted in a Grid and measured, arranged and laid out at the
                // texture size, so it has a size and position before RenderTargetBitmap draws it.
                Grid root = new Grid();
                addChild(root, element);
                root.Measure(new Size(width, height));
                root.Arrange(new Rect(0, 0, width, height));
                root.UpdateLayout();
                RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(root);
                // The template is cached and shared, so it leaves the container again.
                removeFromParent(element);
                drawInfo.element = element;

                // Pbgra32 uses 4 bytes per pixel, so a 640x360 texture needs a 921600-byte buffer
                // with a 2560-byte stride; the same stride is passed to the texture update.
                byte[] pixels = new byte[width * height * 4];
                bitmap.CopyPixels(pixels, width * 4, 0);
                fixed (byte* p = pixels)
                {
                    ((DynamicTexture)drawInfo.texture).update((sbyte*)p, width * 4);
                }
                drawInfo.isReady = true;
            }
            catch (Exception e)
            {
                // A failure leaves isReady false and is stored on the tag rather than escaping the
                // dispatcher call.
                drawInfo.rendererThreadException = e;
            }
            // isRequested is cleared on both paths so onPreDraw can sample again; after a failure,
            // the next detected change makes a new request.
            drawInfo.isRequested = false;
            return null;
        }
    }
}
