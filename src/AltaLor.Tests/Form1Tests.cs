using System;
using System.Drawing;
using System.IO;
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

		// The cell at a 1-based column and row of the loaded grid.
		private object Cell(int col, int row)
		{
			Array cells = (Array)FieldOf(form, "CWCells");
			return cells.GetValue(col - 1 + (row - 1) * (int)FieldOf(form, "ColCount"));
		}

		private Control ControlOf(object cell)
		{
			return (Control)FieldOf(cell, "Parent");
		}

		// Answers the next dialog through its own button, once it shows, after look has seen it
		// and fileName, if any, is typed into its file name box.
		private static void Answer(string button, Action<Form> look, string fileName)
		{
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form dialog in Application.OpenForms)
				{
					Button b = Find<Button>(dialog, delegate(Button c) { return c.Text.Replace("&", "") == button; });
					if (b != null)
					{
						timer.Dispose();
						if (look != null)
						{
							look(dialog);
						}
						if (fileName != null)
						{
							Find<ComboBox>(dialog, delegate(ComboBox c) { return c.DropDownStyle == ComboBoxStyle.DropDown; }).Text = fileName;
						}
						b.PerformClick();
						return;
					}
				}
			};
			timer.Start();
		}

		// The first control of type T within parent that match, if given, takes.
		private static T Find<T>(Control parent, Predicate<T> match) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				if (c is T && (match == null || match((T)c)))
				{
					return (T)c;
				}
				T inner = Find<T>(c, match);
				if (inner != null)
				{
					return inner;
				}
			}
			return null;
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
			Raise(form, "OnActivated", EventArgs.Empty);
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

		[Test]
		public void StartLoadsShippedCrossword()
		{
			Assert.IsFalse(((Panel)FieldOf(form, "paPb")).Visible);
			Assert.AreEqual(14, FieldOf(form, "ColCount"));
			Assert.AreEqual(14, FieldOf(form, "RowCount"));
			Assert.AreEqual(14 * 14, ((Array)FieldOf(form, "CWCells")).Length);

			object home = Cell(1, 2);
			Assert.AreEqual("Home", FieldOf(home, "Text"));
			Assert.AreEqual("A building to live in", FieldOf(home, "Hint"));
			Assert.IsNotNull(((PictureBox)ControlOf(Cell(8, 1))).Image);
			Assert.AreEqual(new Size(99, 49), ControlOf(Cell(1, 4)).Size);

			// HOUSE across and OWL down share their O
			object crossing = Cell(3, 2);
			Assert.AreSame(crossing, FieldOf(Cell(2, 2), "HNext"));
			Assert.AreSame(home, FieldOf(crossing, "HClue"));
			Assert.AreSame(Cell(3, 1), FieldOf(crossing, "VClue"));
			Assert.AreSame(crossing, FieldOf(Cell(3, 1), "StartCell"));
			Assert.AreSame(Cell(3, 3), FieldOf(crossing, "VNext"));
		}

		[Test]
		public void OpenLoadsChosenCrosswordAndNoKeepsGrid()
		{
			object oldCells = FieldOf(form, "CWCells");
			Answer("No", null, null);
			Item("miOpen").PerformClick();
			Assert.AreSame(oldCells, FieldOf(form, "CWCells"));

			string path = Path.Combine(Path.GetTempPath(), "altalor-3x2.fcp");
			File.WriteAllText(path, "<Crossword><ColCount>3</ColCount><RowCount>2</RowCount>" +
				"<Place down=\"false\" firstCol=\"2\" firstRow=\"1\">" +
				"<Cell col=\"1\" row=\"1\" type=\"Clue\" width=\"1\" height=\"1\"><Text>Yes</Text><Hint>Not no</Hint></Cell>" +
				"<Cell col=\"2\" row=\"1\" type=\"Symbol\" /><Cell col=\"3\" row=\"1\" type=\"Symbol\" /></Place></Crossword>");
			string shown = null;
			Answer("Yes", null, null);
			Answer("Open", delegate(Form dialog)
			{
				ListView files = Find<ListView>(dialog, null);
				shown = files.Items.Count == 1 ? files.Items[0].Text : null;
			}, path);
			Control oldLetter = ControlOf(Cell(2, 2));
			Item("miOpen").PerformClick();

			Assert.AreEqual("14x14.fcp", shown);
			Assert.IsTrue(oldLetter.IsDisposed);
			Assert.AreEqual(3 * 2, ((Array)FieldOf(form, "CWCells")).Length);
			Assert.AreEqual("Yes", FieldOf(Cell(1, 1), "Text"));
			Assert.AreEqual(new Size(150, 100), ((Panel)FieldOf(form, "paCW")).Size);
			Assert.IsFalse(((Panel)FieldOf(form, "paPb")).Visible);
		}

		[Test]
		public void ArrowHeadsPointAlongTheirWords()
		{
			Bitmap across = Paint(Cell(2, 2)); // HOUSE's H, its clue on the left
			Bitmap down = Paint(Cell(3, 2));   // OWL's O, its clue above
			Assert.IsTrue(IsBlack(across, 11, 25), "across: head to the right");
			Assert.IsFalse(IsBlack(across, 7, 30), "across: no head below");
			Assert.IsTrue(IsBlack(down, 25, 11), "down: head below");
			Assert.IsFalse(IsBlack(down, 30, 7), "down: no head to the right");
		}

		// The cell as its own Paint handler draws it.
		private Bitmap Paint(object cell)
		{
			Control c = ControlOf(cell);
			Bitmap bitmap = new Bitmap(c.Width, c.Height);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				Raise(c, "OnPaint", new PaintEventArgs(g, c.ClientRectangle));
			}
			return bitmap;
		}

		private static bool IsBlack(Bitmap bitmap, int x, int y)
		{
			return bitmap.GetPixel(x, y).ToArgb() == Color.Black.ToArgb();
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
