using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;


//******************************************************************************
//
// プログラムの開始 : 引数のメディアファイルを順に最後まで再生する
//
//******************************************************************************

namespace melvimex
{
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Application app = new Application();
			// The style TextTemplate gives a template's text box: its text host without a
			// ScrollViewer.
			ControlTemplate text_box_template = new ControlTemplate(typeof(TextBox));
			text_box_template.VisualTree = new FrameworkElementFactory(typeof(Decorator), "PART_ContentHost");
			Style text_box_style = new Style(typeof(TextBox));
			text_box_style.Setters.Add(new Setter(Control.TemplateProperty, text_box_template));
			app.Resources.Add("TextBoxNoScrollViewer", text_box_style);

			Window window = new Window();
			window.Title = "melvimex";
			window.Show();
			IntPtr hwnd = new WindowInteropHelper(window).Handle;

			// Per-user folder for the proxy cache and the editable template list.
			string user_dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "melvimex") + Path.DirectorySeparatorChar;
			Engine.Initialize(hwnd, user_dir + "cache");
			try
			{
				IntegratedCodecManager.checkRegistry(window);
				TextTemplateSetting.LoadTextEffectTemplates(user_dir, false);

				foreach (string path in args)
				{
					Graph graph;
					try
					{
						graph = Graph.createSimpleFileSourceGraph(path, null, true);
					}
					catch (NotSupportedFileException)
					{
						Console.WriteLine("not supported: " + path);
						continue;
					}
					// The end or a failure is reported on the render thread; the frame keeps the
					// window's messages running until then.
					DispatcherFrame frame = new DispatcherFrame();
					graph.onReachedPlayEndTime += delegate(Graph g) { frame.Continue = false; };
					graph.onNotSupportedFile += delegate(Graph g) { Console.WriteLine("not supported: " + path); frame.Continue = false; };
					graph.onRenderingError += delegate(Graph g) { Console.WriteLine("failed to play: " + path); frame.Continue = false; };
					graph.Start();
					Dispatcher.PushFrame(frame);
					graph.Stop();
					graph.Dispose();
				}
			}
			finally
			{
				Engine.UnInitialize();
				window.Close();
			}
		}
	}
}
