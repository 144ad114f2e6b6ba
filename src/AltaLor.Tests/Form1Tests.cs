using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

namespace BridaLia.Tests
{
	[TestFixture]
	public class Form1Tests
	{
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		private Form1 form;

		// A field of the form or of a cell, private ones too.
		private static object FieldOf(object o, string name)
		{
			return o.GetType().GetField(name, Members).GetValue(o);
		}

		// Raises an event of a control, a form or a timer as Windows Forms raises it.
		private static void Raise(object o, string method, EventArgs e)
		{
			o.GetType().GetMethod(method, Members).Invoke(o, new object[] { e });
		}

		private MenuItem Item(string name)
		{
			return (MenuItem)FieldOf(form, name);
		}

		[SetUp]
		public void StartAsMainDoes()
		{
			form = new Form1();
			form.Show();
		}

		[TearDown]
		public void Close()
		{
			form.Dispose();
		}

		[Test]
		public void StartShowsTitleMenusAndImages()
		{
			Assert.AreEqual("AltaLor PPC", form.Text);
			Assert.AreEqual(new[] { "Menu", "Zoom" }, Texts(form.Menu.MenuItems));
			Assert.AreEqual(new[] { "About", "-", "Open", "-", "Exit" }, Texts(form.Menu.MenuItems[0].MenuItems));
			Assert.AreEqual(new[] { "25 %", "50 %", "100 %" }, Texts(form.Menu.MenuItems[1].MenuItems));
			Assert.IsTrue(Item("mi50").Checked);
			Assert.AreEqual(2, ((ImageList)FieldOf(form, "imageList1")).Images.Count);
		}

		private static string[] Texts(Menu.MenuItemCollection items)
		{
			string[] texts = new string[items.Count];
			for (int i = 0; i < texts.Length; i++)
			{
				texts[i] = items[i].Text;
			}
			return texts;
		}
	}
}
