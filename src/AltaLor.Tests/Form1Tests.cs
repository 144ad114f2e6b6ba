/*
 * Drives the main form by calling its protected event methods directly and reading its private
 * fields by reflection, so the tests can check layout, painting, cursor moves and dialogs with no
 * user. SetUp builds, shows and activates a fresh form, which holds the shipped 14x14 grid, and
 * TearDown disposes it, so no test sees another's state. Answer must be called before the click
 * that opens a modal dialog, because its timer is what clicks the dialog's button. Cells are
 * reached by 1-based column and row into the form's flat cell array.
 */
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
		/// <summary>
		/// Covers non-public members so that the protected On... methods and private fields can be
		/// reached. A wrong name makes GetField or GetMethod return null, and the call then throws
		/// NullReferenceException.
		/// </summary>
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
			// Row-major index. In the 14-column grid, Cell(3, 2) is 2 + 1 * 14 = 16.
			return cells.GetValue(col - 1 + (row - 1) * (int)FieldOf(form, "ColCount"));
		}

		private Control ControlOf(object cell)
		{
			// A cell object is not itself the control; the control that shows and paints it is
			// kept in its Parent field.
			return (Control)FieldOf(cell, "Parent");
		}

		// Answers the next dialog through its own button, once it shows, after look has seen it
		// and fileName, if any, is typed into its file name box.
		private static void Answer(string button, Action<Form> look, string fileName)
		{
			// A Windows Forms timer ticks through the message loop that a modal dialog runs, so it
			// can act while PerformClick is still blocked showing that dialog.
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form dialog in Application.OpenForms)
				{
					// The "&" is stripped so that a mnemonic caption such as "&Yes" matches "Yes".
					Button b = Find<Button>(dialog, delegate(Button c) { return c.Text.Replace("&", "") == button; });
					if (b != null)
					{
						// The timer is disposed before clicking, so each Answer call handles one
						// dialog only. Pending calls whose button the open dialog lacks keep
						// polling.
						timer.Dispose();
						if (look != null)
						{
							look(dialog);
						}
						if (fileName != null)
						{
							// The file name box is taken to be the dialog's only editable
							// (DropDown) combo box. If there is none, Find returns null and this
							// line throws.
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
			// Searches depth-first, so a match nested inside a container is found, and an earlier
			// sibling's subtree is searched first.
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

		// Moves the stylus over a cell.
		private void PointAt(object cell)
		{
			// Point (5, 5) lies inside the cell, and no button is pressed, so the stylus only
			// hovers.
			Raise(ControlOf(cell), "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 5, 5, 0));
		}

		private void Type(string keys)
		{
			foreach (char key in keys)
			{
				// Each character goes to the form, not to the cell, as a separate KeyPress.
				Raise(form, "OnKeyPress", new KeyPressEventArgs(key));
			}
		}

		private void Press(Keys key)
		{
			Raise(form, "OnKeyDown", new KeyEventArgs(key));
		}

		private object CursorCell()
		{
			return FieldOf(form, "FocusedCell");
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
			// Activated is raised by hand because no message loop runs in the test to deliver it.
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
			// Five is the number of places in the shipped grid, one progress step each.
			Assert.AreEqual(5, ((ProgressBar)FieldOf(form, "pb")).Value, "a step for each place");
			Assert.AreEqual(14, FieldOf(form, "ColCount"));
			Assert.AreEqual(14, FieldOf(form, "RowCount"));
			Assert.AreEqual(14 * 14, ((Array)FieldOf(form, "CWCells")).Length);

			object home = Cell(1, 2);
			Assert.AreEqual("Home", FieldOf(home, "Text"));
			Assert.AreEqual("A building to live in", FieldOf(home, "Hint"));
			Assert.IsNotNull(((PictureBox)ControlOf(Cell(8, 1))).Image);
			// At 50 % zoom the cells sit 50 px apart and are drawn 49 px wide, so a clue two
			// columns wide is 2 * 50 - 1 = 99.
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
			// Kept so that the No answer can be shown to leave the very same array in place.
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
			// Two timers are queued: Yes for the question asked before opening, and Open for the
			// file dialog that follows. Each waits for a dialog that carries its button.
			Answer("Yes", null, null);
			Answer("Open", delegate(Form dialog)
			{
				ListView files = Find<ListView>(dialog, null);
				shown = files.Items.Count == 1 ? files.Items[0].Text : null;
			}, path);
			// Taken before opening, so the test can check that loading a new grid disposes the old
			// controls.
			Control oldLetter = ControlOf(Cell(2, 2));
			Item("miOpen").PerformClick();

			// The name is captured before the path is typed, so it shows what the dialog listed on
			// its own.
			Assert.AreEqual("14x14.fcp", shown);
			Assert.IsTrue(oldLetter.IsDisposed);
			Assert.AreEqual(3 * 2, ((Array)FieldOf(form, "CWCells")).Length);
			Assert.AreEqual("Yes", FieldOf(Cell(1, 1), "Text"));
			// 3 columns by 2 rows at 50 px each gives 150 by 100.
			Assert.AreEqual(new Size(150, 100), ((Panel)FieldOf(form, "paCW")).Size);
			Assert.IsFalse(((Panel)FieldOf(form, "paPb")).Visible);
		}

		[Test]
		public void ArrowHeadsPointAlongTheirWords()
		{
			Bitmap across = Paint(Cell(2, 2)); // HOUSE's H, its clue on the left
			Bitmap down = Paint(Cell(3, 2));   // OWL's O, its clue above
			// The test points are mirrored across the diagonal, (11, 25) against (25, 11), so an
			// across head and a down head are told apart.
			Assert.IsTrue(IsBlack(across, 11, 25), "across: head to the right");
			Assert.IsFalse(IsBlack(across, 7, 30), "across: no head below");
			Assert.IsTrue(IsBlack(down, 25, 11), "down: head below");
			Assert.IsFalse(IsBlack(down, 30, 7), "down: no head to the right");
		}

		[Test]
		public void PointingAtClueShowsHintAndMarksWordUntilTick()
		{
			PointAt(Cell(1, 2));
			Panel hint = (Panel)FieldOf(form, "paHint");
			Assert.IsTrue(hint.Visible);
			Assert.AreEqual("A building to live in", ((Label)FieldOf(form, "laHint")).Text);
			Assert.AreSame(Cell(2, 2), CursorCell());
			// YellowGreen marks the cursor cell and Yellow the other letters of the focused word.
			// ARGB 0 is the blank bitmap's transparent black, meaning nothing was painted there.
			Assert.AreEqual(Color.YellowGreen.ToArgb(), Paint(Cell(2, 2)).GetPixel(2, 2).ToArgb());
			Assert.AreEqual(Color.Yellow.ToArgb(), Paint(Cell(6, 2)).GetPixel(2, 2).ToArgb());
			Assert.AreEqual(0, Paint(Cell(3, 3)).GetPixel(2, 2).ToArgb(), "OWL's letters stay unmarked");

			// The tick is raised at once rather than waiting for the timer's interval.
			Raise(FieldOf(form, "tiHint"), "OnTick", EventArgs.Empty);
			Assert.IsFalse(hint.Visible);
		}

		[Test]
		public void PointingAtLetterMovesCursorOnlyWithinFocusedWord()
		{
			PointAt(Cell(3, 1)); // OWL, down
			PointAt(Cell(3, 3));
			Assert.AreSame(Cell(3, 3), CursorCell());
			PointAt(Cell(4, 2)); // HOUSE's only
			Assert.AreSame(Cell(3, 3), CursorCell());

			PointAt(Cell(1, 2)); // HOUSE, across
			PointAt(Cell(5, 2));
			Assert.AreSame(Cell(5, 2), CursorCell());
			PointAt(Cell(3, 3)); // OWL's only
			Assert.AreSame(Cell(5, 2), CursorCell());
		}

		[Test]
		public void TypingFillsCursorCellAndMovesOn()
		{
			PointAt(Cell(1, 2));
			Type("h");
			Assert.AreEqual("H", FieldOf(Cell(2, 2), "Text"));
			Assert.AreSame(Cell(3, 2), CursorCell());
			Assert.IsFalse(((Panel)FieldOf(form, "paHint")).Visible);
		}

		[Test]
		public void BackspaceMovesCursorBack()
		{
			PointAt(Cell(3, 1)); // OWL, down
			Type("o");
			Press(Keys.Back);
			Assert.AreSame(Cell(3, 2), CursorCell());
		}

		[Test]
		public void TypingStaysWithinWordAndShowsInCrossingWord()
		{
			PointAt(Cell(1, 4)); // LAMP, across
			Press(Keys.Back);
			Assert.AreSame(Cell(3, 4), CursorCell(), "Backspace stops on the first letter");
			Type("1");
			Assert.AreEqual("", FieldOf(Cell(3, 4), "Text"), "neither a letter nor a space");
			Assert.AreSame(Cell(3, 4), CursorCell());
			// LAMP fills columns 3 to 6. After the "p" the cursor stays on column 6, so the
			// trailing space overwrites that cell.
			Type("lamp ");
			Assert.AreSame(Cell(6, 4), CursorCell(), "typing stops on the last letter");
			Assert.AreEqual(" ", FieldOf(Cell(6, 4), "Text"));

			PointAt(Cell(3, 1)); // OWL, down, ends in LAMP's L
			// O goes into (3, 2) and W into (3, 3). The cursor then stops on (3, 4), which already
			// holds the L typed for LAMP.
			Type("ow");
			Assert.AreSame(Cell(3, 4), CursorCell());
			Assert.AreEqual("L", FieldOf(CursorCell(), "Text"));
		}

		[Test]
		public void ArrowKeysScrollACellAtATimeWithinTheGrid()
		{
			Panel grid = (Panel)FieldOf(form, "paCW");
			Press(Keys.Up);
			Press(Keys.Left);
			Assert.AreEqual(new Point(0, 0), grid.Location);
			Press(Keys.Right);
			Press(Keys.Down);
			// Each arrow press moves the grid by one 50 px cell.
			Assert.AreEqual(new Point(-50, -50), grid.Location);
			for (int i = 0; i < 14; i++)
			{
				Press(Keys.Right);
				Press(Keys.Down);
			}
			// The grid is 14 * 50 = 700 px across, and scrolling stops once its right and bottom
			// edges meet the client area's.
			Point end = new Point(form.ClientSize.Width - 700, form.ClientSize.Height - 700);
			Assert.AreEqual(end, grid.Location);
			Press(Keys.Up);
			Press(Keys.Left);
			Assert.AreEqual(new Point(end.X + 50, end.Y + 50), grid.Location);
		}

		[Test]
		public void ZoomResizesCellsOnceAndMovesCheck()
		{
			for (int click = 0; click < 2; click++) // the second on the checked item changes nothing
			{
				Item("mi100").PerformClick();
				// At 100 % the cells are 70 px apart and drawn 69 px wide, so cell (2, 2) sits at
				// (2 - 1) * 70 = 70.
				Assert.AreEqual(new Size(69, 69), ControlOf(Cell(2, 2)).Size);
				Assert.AreEqual(new Point(70, 70), ControlOf(Cell(2, 2)).Location);
				Assert.AreEqual(new Size(139, 69), ControlOf(Cell(1, 4)).Size);
				Assert.AreEqual(14 * 70, ((Panel)FieldOf(form, "paCW")).Width);
				Assert.IsTrue(Item("mi100").Checked);
				Assert.IsFalse(Item("mi50").Checked);
			}
		}

		[Test]
		public void AboutTellsNameVersionAndSite()
		{
			string text = null;
			// Reads the message from the message box's private field, since the box shows no label
			// that Find could use.
			Answer("OK", delegate(Form dialog) { text = (string)FieldOf(dialog, "msgbox_text"); }, null);
			Item("miAbout").PerformClick();
			StringAssert.Contains("AltaLor PPC", text);
			StringAssert.Contains("1.0.1", text);
			StringAssert.Contains("altalor.com", text);
		}

		[Test]
		public void ExitClosesOnlyWhenAnsweredYes()
		{
			Answer("No", null, null);
			Item("miExit").PerformClick();
			Assert.IsTrue(form.Visible);
			Answer("Yes", null, null);
			Item("miExit").PerformClick();
			// After Yes the form is disposed, so TearDown disposes it a second time.
			Assert.IsTrue(form.IsDisposed);
		}

		[Test]
		public void InputPanelKeepsCursorAboveItAndGridWithinWindow()
		{
			Panel grid = (Panel)FieldOf(form, "paCW");
			Microsoft.WindowsCE.Forms.InputPanel panel = (Microsoft.WindowsCE.Forms.InputPanel)FieldOf(form, "inputPanel1");
			PointAt(Cell(10, 14)); // STAR, on the grid's last row
			panel.Enabled = true;
			// The panel's Bounds are 80 px high, so the grid's 700 px bottom must stay above the
			// form's height less 80.
			Assert.LessOrEqual(grid.Top + 14 * 50, form.Height - panel.Bounds.Height);
			panel.Enabled = false;
			// Once the panel hides, the grid's bottom lines up with the client area's bottom
			// again.
			Assert.AreEqual(form.ClientSize.Height - 14 * 50, grid.Top);
		}

		// The cell as its own Paint handler draws it.
		private Bitmap Paint(object cell)
		{
			Control c = ControlOf(cell);
			Bitmap bitmap = new Bitmap(c.Width, c.Height);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				// Paints the whole client rectangle into a bitmap of the control's size, with no
				// screen involved.
				Raise(c, "OnPaint", new PaintEventArgs(g, c.ClientRectangle));
			}
			return bitmap;
		}

		private static bool IsBlack(Bitmap bitmap, int x, int y)
		{
			// ARGB values are compared because Color equality also compares names, so a known
			// color and an equal read pixel would differ.
			return bitmap.GetPixel(x, y).ToArgb() == Color.Black.ToArgb();
		}

		private static string[] Texts(Menu.MenuItemCollection items)
		{
			// Builds a plain array so that NUnit can compare menu captions by value.
			string[] texts = new string[items.Count];
			for (int i = 0; i < texts.Length; i++)
			{
				texts[i] = items[i].Text;
			}
			return texts;
		}
	}
}
