/*
 * Loads a crossword grid from an XML puzzle file into a scrollable panel of per-cell controls,
 * then lets the user fill it in with the pointer and the keyboard. Form1_Activated parses the file
 * while the progress panel is visible. It creates a control and a CWCell for each grid position
 * and links symbol cells into across and down chains, each starting at its clue's StartCell.
 * Moving the pointer over a clue selects it and shows a timed hint; typed letters fill FocusedCell
 * and advance it along the chain, and Backspace steps it back. UpdatePlace repaints one word,
 * while CellScroll and MakeFocusedVisible share ASPosition to keep the grid panel clamped and the
 * focused cell on screen.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Reflection;

namespace BridaLia
{
	public class Form1 : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.MenuItem miFile;
		private System.Windows.Forms.MenuItem miZoom;
		private System.Windows.Forms.Panel paCW;
		private System.Windows.Forms.Panel paPb;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ProgressBar pb;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Timer tiHint;
		private System.Windows.Forms.MenuItem mi25;
		private System.Windows.Forms.MenuItem mi50;
		private System.Windows.Forms.MenuItem mi100;
		private System.Windows.Forms.MenuItem miExit;
		private System.Windows.Forms.MenuItem miAbout;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.Panel paHint;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label laHint;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
		private System.Windows.Forms.MenuItem miOpen;
		private System.Windows.Forms.MenuItem menuItem2;

		/// <summary>
		/// Pixel pitch of one grid cell; cell controls are drawn one pixel smaller, so the black
		/// paCW background shows between them as grid lines. Starts at 50, matching the checked 50
		/// % menu item.
		/// </summary>
		private int CellSize;
		/// <summary>
		/// Cell that receives the next typed letter; it lies in FocusedClue's chain in
		/// FocusedClue's direction.
		/// </summary>
		private CWCell FocusedCell;
		private CWCell FocusedClue;
		/// <summary>
		/// Row-major grid: position (col, row) is stored at col + row * ColCount, so a 14x14 cell
		/// at col 3, row 2 sits at index 31.
		/// </summary>
		private CWCell[] CWCells;
		private int ColCount;
		private int RowCount;
		private Pen PenBlack = new Pen(Color.Black, 1);
		private Point CurCell = new Point(0, 0);
		private Point CurPix = new Point(0, 0);
		private SolidBrush BlackBrush = new SolidBrush(Color.Black);
		private SolidBrush YellowBrush = new SolidBrush(Color.Yellow);
		private SolidBrush YellowGreenBrush = new SolidBrush(Color.YellowGreen);
		private SolidBrush WhiteBrush = new SolidBrush(Color.White);
		private SolidBrush SilverBrush = new SolidBrush(Color.Silver);
		private SolidBrush GrayBrush = new SolidBrush(Color.Gray);

		/// <summary>
		/// Intended top-left of paCW relative to the form, shared by CellScroll and
		/// MakeFocusedVisible; it is non-positive once clamped because the grid only scrolls left
		/// and up.
		/// </summary>
		private Point ASPosition = new Point(0, 0);
		
		/// <summary>
		/// The dialog's FileName is what Form1_Activated loads, so the first activation opens the
		/// default puzzle from the crosswords folder beside the executable.
		/// </summary>
		public Form1()
		{
			InitializeComponent();
			CellSize = 50;

			openFileDialog1.InitialDirectory = Path.Combine(
				Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), 
				"crosswords");

			openFileDialog1.FileName = Path.Combine(openFileDialog1.InitialDirectory, "14x14.fcp");
		}

		/// <summary>
		/// Searches the form's own controls, not paCW's, from the last one back, stopping at the
		/// first whose Name matches; returns false when there are no controls.
		/// </summary>
		private bool IsControlExists(string s)
		{
			bool fOut = false;

			for (int i = this.Controls.Count - 1; i >= 0 && !fOut; i--)
			{
				if (this.Controls[i].Name == s)
				{
					fOut = true;
				}
			}

			return fOut;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// KeyPreview is set below so the form's key handlers receive keys even while a cell panel
		/// has focus; the hint timer fires after 3000 ms.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.miFile = new System.Windows.Forms.MenuItem();
			this.miAbout = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.miZoom = new System.Windows.Forms.MenuItem();
			this.mi25 = new System.Windows.Forms.MenuItem();
			this.mi50 = new System.Windows.Forms.MenuItem();
			this.mi100 = new System.Windows.Forms.MenuItem();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.paCW = new System.Windows.Forms.Panel();
			this.paHint = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.laHint = new System.Windows.Forms.Label();
			this.paPb = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.pb = new System.Windows.Forms.ProgressBar();
			this.imageList1 = new System.Windows.Forms.ImageList();
			this.tiHint = new System.Windows.Forms.Timer();
			this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
			this.miOpen = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.paCW.SuspendLayout();
			this.paHint.SuspendLayout();
			this.panel1.SuspendLayout();
			this.paPb.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.miFile);
			this.mainMenu1.MenuItems.Add(this.miZoom);
			// 
			// miFile
			// 
			this.miFile.MenuItems.Add(this.miAbout);
			this.miFile.MenuItems.Add(this.menuItem1);
			this.miFile.MenuItems.Add(this.miOpen);
			this.miFile.MenuItems.Add(this.menuItem2);
			this.miFile.MenuItems.Add(this.miExit);
			this.miFile.Text = "Menu";
			// 
			// miAbout
			// 
			this.miAbout.Text = "About";
			this.miAbout.Click += new System.EventHandler(this.miAbout_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "-";
			// 
			// miExit
			// 
			this.miExit.Text = "Exit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// miZoom
			// 
			this.miZoom.MenuItems.Add(this.mi25);
			this.miZoom.MenuItems.Add(this.mi50);
			this.miZoom.MenuItems.Add(this.mi100);
			this.miZoom.Text = "Zoom";
			// 
			// mi25
			// 
			this.mi25.Text = "25 %";
			this.mi25.Click += new System.EventHandler(this.mi25_Click);
			// 
			// mi50
			// 
			this.mi50.Checked = true;
			this.mi50.Text = "50 %";
			this.mi50.Click += new System.EventHandler(this.mi50_Click);
			// 
			// mi100
			// 
			this.mi100.Text = "100 %";
			this.mi100.Click += new System.EventHandler(this.mi100_Click);
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.FileName = "14x14.fcp";
			this.openFileDialog1.Filter = "AltaLor(*.fcp)|*.fcp";
			// 
			// paCW
			// 
			this.paCW.BackColor = System.Drawing.Color.Black;
			this.paCW.Controls.Add(this.paHint);
			this.paCW.Location = new System.Drawing.Point(0, 0);
			this.paCW.Name = "paCW";
			this.paCW.Size = new System.Drawing.Size(240, 215);
			this.paCW.Paint += new System.Windows.Forms.PaintEventHandler(this.paCW_Paint);
			// 
			// paHint
			// 
			this.paHint.BackColor = System.Drawing.Color.Gray;
			this.paHint.Controls.Add(this.panel1);
			this.paHint.Location = new System.Drawing.Point(60, 85);
			this.paHint.Name = "paHint";
			this.paHint.Size = new System.Drawing.Size(103, 46);
			this.paHint.Visible = false;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.Info;
			this.panel1.Controls.Add(this.laHint);
			this.panel1.Location = new System.Drawing.Point(1, 1);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(101, 44);
			// 
			// laHint
			// 
			this.laHint.BackColor = System.Drawing.SystemColors.Info;
			this.laHint.Location = new System.Drawing.Point(1, 1);
			this.laHint.Name = "laHint";
			this.laHint.Size = new System.Drawing.Size(101, 44);
			// 
			// paPb
			// 
			this.paPb.Controls.Add(this.label1);
			this.paPb.Controls.Add(this.pb);
			this.paPb.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.paPb.Location = new System.Drawing.Point(0, 215);
			this.paPb.Name = "paPb";
			this.paPb.Size = new System.Drawing.Size(240, 53);
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label1.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(240, 25);
			this.label1.Text = "AltaLor.com";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			//
			// pb
			// 
			this.pb.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pb.Location = new System.Drawing.Point(0, 25);
			this.pb.Name = "pb";
			this.pb.Size = new System.Drawing.Size(240, 28);
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(128, 128);
			this.imageList1.Images.Clear();
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			// 
			// tiHint
			// 
			this.tiHint.Interval = 3000;
			this.tiHint.Tick += new System.EventHandler(this.tiHint_Tick);
			// 
			// inputPanel1
			// 
			this.inputPanel1.EnabledChanged += new System.EventHandler(this.inputPanel1_EnabledChanged);
			// 
			// miOpen
			// 
			this.miOpen.Text = "Open";
			this.miOpen.Click += new System.EventHandler(this.miOpen_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "-";
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.paPb);
			this.Controls.Add(this.paCW);
			this.KeyPreview = true;
			this.Menu = this.mainMenu1;
			this.Name = "Form1";
			this.Text = "AltaLor PPC";
			this.Activated += new System.EventHandler(this.Form1_Activated);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Form1_KeyPress);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyUp);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
			this.paCW.ResumeLayout(false);
			this.paHint.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.paPb.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Обработчики событий формы

		/// <summary>
		/// Doubles as the loader: it runs only while the progress panel is visible, which is true
		/// at first activation and again after miOpen_Click shows it, so later activations do
		/// nothing.
		/// </summary>
		private void Form1_Activated(object sender, System.EventArgs e)
		{
			if (paPb.Visible)
			{
				FocusedCell = null;
				FocusedClue = null;
				string s = "";
				// Атрибуты элемента <Place>
				int iCol;
				int iRow;
				XmlAttributeCollection xmlAttribs;
				XmlDocument doc = new XmlDocument();
				// With no resolver, loading does not fetch external resources such as DTDs
				// referenced by the file.
				doc.XmlResolver = null;
				doc.Load(openFileDialog1.FileName);
				bool bDown;

				// Глобальные переменные класса
				XmlNodeList xmlPlaces = doc.GetElementsByTagName("Place");
				ColCount = Convert.ToInt16(doc.GetElementsByTagName("ColCount")[0].InnerText);
				RowCount = Convert.ToInt16(doc.GetElementsByTagName("RowCount")[0].InnerText);
				// Allocated fresh on each load; every slot stays null until a Place element
				// mentions that position.
				CWCells = new CWCell[RowCount * ColCount];
				paPb.Update();
				paCW.SuspendLayout();
				// The grid panel is sized to whole cells and can be larger than the form, which is
				// why scrolling is needed.
				paCW.Width = ColCount * CellSize;
				paCW.Height = RowCount * CellSize;
				paPb.Update();

				pb.Value = 0;
				pb.Maximum = xmlPlaces.Count;

				// Places are read from last to first, and the progress bar maximum equals the
				// Place count, so each Place advances it by exactly one.
				for (int Place = xmlPlaces.Count - 1; Place >= 0; Place--)
				{
					pb.Value = pb.Value + 1;
					// Атрибуты элемента <StartPlace>
					bDown = xmlPlaces[Place].Attributes.GetNamedItem("down").Value == "true";
					XmlNodeList xmlPlacesElements = xmlPlaces[Place].ChildNodes;
					// Symbol cells are one pixel smaller than the pitch to leave the grid line.
					Size size = new Size(CellSize - 1, CellSize - 1);
					CWCell myTag = null;
					CWCell prevCell = null;

					for (int i = 0, j = xmlPlacesElements.Count; i < j; i++)
					{
						xmlAttribs = xmlPlacesElements[i].Attributes;
						// File coordinates are 1-based; subtracting 1 gives the 0-based column and
						// row used for CWCells and pixel positions.
						iCol = Convert.ToInt16(xmlAttribs.GetNamedItem("col").Value) - 1;
						iRow = Convert.ToInt16(xmlAttribs.GetNamedItem("row").Value) - 1;
						// Control names encode the grid position, such as x3y2; text clues get a c
						// suffix and symbols an a suffix.
						s = "x" + Convert.ToString(iCol) + "y" + Convert.ToString(iRow);
						// A position is built only once; a later Place that reaches an existing
						// symbol only adds links, and an existing clue position is skipped.
						if (CWCells[iCol + iRow * ColCount] == null)
						{
							if (xmlAttribs.GetNamedItem("type").InnerText == "Clue")
							{
								// A clue element with a third child is an image clue; that child's
								// text is a file name resolved against the puzzle file's folder.
								if (xmlPlacesElements[i].ChildNodes.Count > 2)
								{
									PictureBox p = new PictureBox();
									p.Location = new Point(iCol * CellSize, iRow * CellSize);
									p.Name = s;
									p.SizeMode = PictureBoxSizeMode.StretchImage;
									p.Image = new Bitmap(Path.Combine(
										Path.GetDirectoryName(openFileDialog1.FileName), 
										xmlPlacesElements[i].ChildNodes[2].InnerText));
									p.MouseMove += new MouseEventHandler(this.Cell_MouseMove);

									CWCells[iCol + iRow * ColCount] = new CWCell(
										new Point(iCol, iRow), 
										xmlPlacesElements[i].ChildNodes[0].InnerText,
										xmlPlacesElements[i].ChildNodes[1].InnerText,
										true, p, null, null);

									myTag = CWCells[iCol + iRow * ColCount];

									myTag.Down = bDown;
									// Clue width and height are given in cells, so a 2x1 clue at
									// pitch 50 becomes a 99x49 control.
									myTag.Size = new Point(
										Convert.ToInt16(xmlAttribs.GetNamedItem("width").Value),
										Convert.ToInt16(xmlAttribs.GetNamedItem("height").Value));
									p.Size = new Size(
										myTag.Size.X * CellSize - 1, 
										myTag.Size.Y * CellSize - 1);
									p.Tag = myTag;
									p.Parent = paCW;
								}
								else
								{
									Panel p = new Panel();
									p.BackColor = Color.White;
									p.Location = new Point(iCol * CellSize, iRow * CellSize);
									p.Name = s + "c";
									p.MouseMove += new MouseEventHandler(Cell_MouseMove);

									CWCells[iCol + iRow * ColCount] = new CWCell(
										new Point(iCol, iRow), 
										xmlPlacesElements[i].ChildNodes[0].InnerText,
										xmlPlacesElements[i].ChildNodes[1].InnerText,
										true, p, null, null);

									myTag = CWCells[iCol + iRow * ColCount];

									myTag.Down = bDown;
									
									p.Tag = myTag;
									p.Paint += new PaintEventHandler(Cell_Paint);

									myTag.Size = new Point(
										Convert.ToInt16(xmlAttribs.GetNamedItem("width").Value),
										Convert.ToInt16(xmlAttribs.GetNamedItem("height").Value));

									p.Size = new Size(
										myTag.Size.X * CellSize - 1, 
										myTag.Size.Y * CellSize - 1);

									p.Parent = paCW;
								}
							}
							else // Символ
							{
								// A Place must list its clue before its symbols, because myTag
								// (the clue) is dereferenced below for every symbol.
								Panel p = new Panel();
								p.Location = new Point(iCol * CellSize, iRow * CellSize);
								p.Name = s + "a";
								p.Size = size;
								p.BackColor = System.Drawing.Color.White;
								p.Parent = paCW;
								// Атрибуты элемента <StartPlace>
								xmlAttribs = xmlPlaces[Place].Attributes;
								// The clue is passed as the sixth constructor argument for across
								// words and the seventh for down words, and the chain link is set
								// in the matching direction.
								if (bDown)
								{
									p.Tag = CWCells[iCol + iRow * ColCount] = 
										new CWCell(new Point(iCol, iRow), 
										"", "", 
										false, p, null, myTag);

									CWCells[iCol + iRow * ColCount].VPrev = prevCell;

									if (prevCell != null)
									{
										prevCell.VNext = CWCells[iCol + iRow * ColCount];
									}
								}
								else
								{
									p.Tag = CWCells[iCol + iRow * ColCount] = 
										new CWCell(new Point(iCol, iRow), 
										"", "",
										false, p, myTag, null);

									CWCells[iCol + iRow * ColCount].HPrev = prevCell;

									if (prevCell != null)
									{
										prevCell.HNext = CWCells[iCol + iRow * ColCount];
									}

									CWCells[iCol + iRow * ColCount].HClue = myTag;
								}
                            
								// prevCell carries the previous symbol of this Place so the next
								// symbol can be linked back to it, building a doubly linked word.
								prevCell = CWCells[iCol + iRow * ColCount];

								// StartCell becomes the first symbol in the Place's element order,
								// which is where focus jumps when the clue is selected.
								if (myTag.StartCell == null)
								{
									myTag.StartCell = CWCells[iCol + iRow * ColCount];
								}

								Point curPoint = new Point(
									Convert.ToInt16(xmlAttribs.GetNamedItem("firstCol").Value) - 1,
									Convert.ToInt16(xmlAttribs.GetNamedItem("firstRow").Value) - 1);

								// Only the symbol at the Place's firstCol/firstRow records the
								// clue position in RemV or RemH, which makes DrawArrow draw an
								// arrow in that single cell.
								if (curPoint.X == iCol && curPoint.Y == iRow)
								{
									if (bDown)
									{
										CWCells[iCol + iRow * ColCount].RemV = myTag.Own;
									}
									else
									{
										CWCells[iCol + iRow * ColCount].RemH = myTag.Own;
									}
								}

								p.Paint += new PaintEventHandler(Cell_Paint);		
								p.MouseMove += new MouseEventHandler(this.Cell_MouseMove);
							}
						}
                        else // Уже есть ячейка
                        {
                            // A shared symbol gains the second direction's clue and links here, so
                            // a crossing cell ends up in both an across and a down chain.
                            if (xmlAttribs.GetNamedItem("type").InnerText == "Symbol")
                            {
                                xmlAttribs = xmlPlaces[Place].Attributes;
                                Point curPoint = new Point(
                                    Convert.ToInt16(xmlAttribs.GetNamedItem("firstCol").Value) - 1,
                                    Convert.ToInt16(xmlAttribs.GetNamedItem("firstRow").Value) - 1);						

                                CWCell cur = CWCells[iCol + iRow * ColCount];
								if (bDown)
								{
									cur.VClue = myTag;									
									cur.VPrev = prevCell;

									if (prevCell != null)
									{
										prevCell.VNext = cur;
									}
								}
								else
								{
									cur.HClue = myTag;
									cur.HPrev = prevCell;

									if (prevCell != null)
									{
										prevCell.HNext = cur;
									}
								}
                            							
								prevCell = cur;

								if (myTag.StartCell == null)
								{
									myTag.StartCell = cur;
								}

                                if (curPoint.X == iCol && curPoint.Y == iRow)
                                {
                                    if (bDown)
                                    {                                   
                                        // For a shared start cell the arrow source is taken from
                                        // the Place's first child element rather than from myTag.
                                        cur.RemV.X = Convert.ToInt16(xmlPlacesElements[0].Attributes.GetNamedItem("col").Value) - 1;
                                        cur.RemV.Y = Convert.ToInt16(xmlPlacesElements[0].Attributes.GetNamedItem("row").Value) - 1;
                                    }
                                    else
                                    {
                                        cur.RemH.X = Convert.ToInt16(xmlPlacesElements[0].Attributes.GetNamedItem("col").Value) - 1;
                                        cur.RemH.Y = Convert.ToInt16(xmlPlacesElements[0].Attributes.GetNamedItem("row").Value) - 1;
                                    }
                                }
                            }	
                        }
                    }
                }
				
				// Hiding the progress panel ends loading, so later Activated events skip the
				// parse.
				paPb.Hide();
				paCW.Left = 0;
				paCW.Top = 0;
				
				paCW.ResumeLayout();
			}
        }

        private void paCW_Paint(object sender, PaintEventArgs e)
        {
        }

		private void Arrow_Paint(bool AHor, int RemX, int RemY, int StartX, int StartY)
		{
		}

		/// <summary>
		/// Fills a small triangle whose base is centred on AStart and whose tip lies 6 px away,
		/// pointing right for across and down for down.
		/// </summary>
		private void ArrowHead(bool ADown, Point AStart, PaintEventArgs e)
		{
			Point[] fill = new Point[4];
			if (!ADown)
			{
				fill[0] = AStart;
				fill[1] = new Point(AStart.X, AStart.Y - 3);
				fill[2] = new Point(AStart.X + 6, AStart.Y);
				fill[3] = new Point(AStart.X, AStart.Y + 3);
			}
			else
			{
				fill[0] = AStart;
				fill[1] = new Point(AStart.X - 3, AStart.Y);
				fill[2] = new Point(AStart.X, AStart.Y + 6);
				fill[3] = new Point(AStart.X + 3, AStart.Y);
			}
			e.Graphics.FillPolygon(BlackBrush, fill);
		}

		/// <summary>
		/// Arrows start on the cell edge facing the clue. With pitch 50 and the clue one column
		/// left, the direction is (1,0), so the line runs from (0,25) to (7,25) and the head points
		/// right from there.
		/// </summary>
		private void DrawArrow(CWCell ACWCell, PaintEventArgs e)
		{			
			Point myDir = new Point(0, 0);
			Point midPoint = new Point(CellSize / 2, CellSize / 2);
			Point endPoint = new Point(0, 0);
			
			// Only an X above -1 counts as a recorded clue position; otherwise no across arrow is
			// drawn.
			if (ACWCell.RemH.X > -1)
			{
				myDir.X = Math.Sign(ACWCell.Own.X - ACWCell.RemH.X);
				myDir.Y = Math.Sign(ACWCell.Own.Y - ACWCell.RemH.Y);
				// midPoint moves to the edge: direction 1 gives 0, direction 0 keeps the centre,
				// and direction -1 gives the full pitch.
				midPoint.X -= midPoint.X * myDir.X;
				midPoint.Y -= midPoint.Y * myDir.Y;
				endPoint.X = midPoint.X + 7 * myDir.X;
				endPoint.Y = midPoint.Y + 7 * myDir.Y;

				e.Graphics.DrawLine(PenBlack, midPoint.X, midPoint.Y, endPoint.X, endPoint.Y);
				ArrowHead(false, endPoint, e);
			}

			if (ACWCell.RemV.X > -1)
			{
				// midPoint is reset here because the across branch above has already moved it.
				midPoint.X = midPoint.Y = CellSize / 2;
				myDir.X = Math.Sign(ACWCell.Own.X - ACWCell.RemV.X);
				myDir.Y = Math.Sign(ACWCell.Own.Y - ACWCell.RemV.Y);
				midPoint.X -= midPoint.X * myDir.X;
				midPoint.Y -= midPoint.Y * myDir.Y;
				endPoint.X = midPoint.X + 7 * myDir.X;
				endPoint.Y = midPoint.Y + 7 * myDir.Y;

				e.Graphics.DrawLine(PenBlack, midPoint.X, midPoint.Y, endPoint.X, endPoint.Y);
				ArrowHead(true, endPoint, e);
			}
		}

		/// <summary>
		/// Clues are filled silver with their text top-left in the hint font. Symbols are
		/// highlighted when they belong to FocusedClue in either direction, yellow-green for
		/// FocusedCell and yellow otherwise, then show their letter centred, followed by any
		/// arrows.
		/// </summary>
		private void Cell_Paint(object sender, PaintEventArgs e)
		{
			StringFormat sf = new StringFormat(StringFormatFlags.NoClip);
			CWCell cur = (sender as Control).Tag as CWCell;

			if (cur.isClue)
			{
				sf.Alignment = StringAlignment.Near;
				sf.LineAlignment = StringAlignment.Near;
				e.Graphics.FillRectangle(this.SilverBrush, (sender as Control).ClientRectangle);
				e.Graphics.DrawString(cur.Text, this.laHint.Font, this.BlackBrush, (sender as Control).ClientRectangle, sf);
			}
			else
			{
				// The null checks stop unlinked cells from matching when FocusedClue is itself
				// null.
				if ((cur.HClue == FocusedClue && cur.HClue != null) ||
					(cur.VClue == FocusedClue && cur.VClue != null))
				{
					if (cur == FocusedCell)
					{
						e.Graphics.FillRectangle(this.YellowGreenBrush, (sender as Control).ClientRectangle);
					}
					else
					{
						e.Graphics.FillRectangle(this.YellowBrush, (sender as Control).ClientRectangle);
					}
				}

				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Center;
				e.Graphics.DrawString(cur.Text, this.label1.Font, this.GrayBrush, (sender as Control).ClientRectangle, sf);
				DrawArrow(cur, e);
			}
		}

		/// <summary>
		/// Drives selection from pointer movement: over a symbol of the focused word it moves
		/// FocusedCell there, and over a clue it selects that clue, focuses its StartCell and shows
		/// the hint for the timer's interval.
		/// </summary>
		private void Cell_MouseMove(object sender, MouseEventArgs e)
		{
			tiHint.Enabled = false;
			CWCell OldFocusedClue = FocusedClue;
			CWCell cur = (sender as Control).Tag as CWCell;
			// Only symbols linked in the focused clue's own direction can take focus; others leave
			// FocusedCell unchanged.
			if (FocusedClue != null && !cur.isClue)
			{			
				if (FocusedClue.Down)
				{
					if (cur.VClue == FocusedClue)
					{
						FocusedCell = cur;
					}
				}	
				else if (cur.HClue == FocusedClue)
				{
					FocusedCell = cur;
				}
			
				UpdatePlace(FocusedClue);
			}
			
			if (cur.isClue)
			{
				FocusedClue = cur;
				FocusedCell = FocusedClue.StartCell;
				MakeFocusedVisible();
				paHint.BringToFront();
				laHint.Text = cur.Hint;
				CurPix.X = e.X;
				CurPix.Y = e.Y;
				// The hint position is computed in screen coordinates so it can be compared with
				// the form size, then converted back into paCW coordinates because paHint is a
				// child of paCW.
				CurPix = (sender as Control).PointToScreen(CurPix);

				// Past the middle of the form the hint is flipped to the pointer's left or above,
				// keeping it inside the visible area.
				if (CurPix.X > this.Width / 2)
				{
					CurPix.X -= paHint.Width;
				}
				if (CurPix.Y > this.Height / 2)
				{
					CurPix.Y -= paHint.Height;
				}
				CurPix = paCW.PointToClient(CurPix);
				paHint.Left = CurPix.X;
				paHint.Top = CurPix.Y;
				paHint.Visible = true;				
				tiHint.Enabled = true;

				MakeFocusedVisible();
				// Both the new and the previous clue's words are repainted so the old highlight is
				// removed.
				UpdatePlace(FocusedClue);
				UpdatePlace(OldFocusedClue);
			}		
			else
			{
				paHint.Visible = false;
			}
		}

		private void tiHint_Tick(object sender, EventArgs e)
		{
			paHint.Visible = false;
			tiHint.Enabled = false;
		}

		/// <summary>
		/// The Zoom argument is the cell pitch in pixels.
		/// </summary>
		private void mi25_Click(object sender, System.EventArgs e)
		{			
			Zoom(30, sender);
		}

		private void mi50_Click(object sender, System.EventArgs e)
		{
			Zoom(50, sender);
		}

		private void mi100_Click(object sender, System.EventArgs e)
		{
			Zoom(70, sender);		
		}

		/// <summary>
		/// Устанавливает размер ячеек согласно
		/// </summary>
		/// <param name="NewCellSize">Размер ячейки кроссворда в px</param>
		/// <param name="sender">Элемент меню, по которому был произведен щелчок</param>
		private void Zoom(int NewCellSize, object sender)
		{
			MenuItem miSender = sender as MenuItem;

			// Nothing happens when the item is already checked or the pitch would not change,
			// which also avoids a rescale by a factor of 1.
			if (!miSender.Checked && NewCellSize != CellSize)
			{
				int i;
				for (i = miSender.Parent.MenuItems.Count - 1; i >= 0; i--)
				{
					miSender.Parent.MenuItems[i].Checked = false;
				}
				miSender.Checked = true;

				paCW.SuspendLayout();

				for (i = paCW.Controls.Count - 1; i >= 0; i--)
				{
					Control myControl = paCW.Controls[i];

					// Multiplying before dividing keeps integer precision; CellSize must still
					// hold the old pitch here, so it is updated only after the loop.
					myControl.Left = myControl.Left * NewCellSize / CellSize;
					myControl.Top = myControl.Top * NewCellSize / CellSize;
				
					// Controls without a Tag, such as the hint panel, are only repositioned.
					if (myControl.Tag != null)
					{
						if ((myControl.Tag as CWCell).isClue)
						{					
							// Clue controls are stored as cells * pitch - 1, so adding 1 back
							// scales whole cells: a 99 px two-cell clue at 50 becomes 100 * 70 /
							// 50 - 1 = 139 at 70.
							myControl.Width = ((myControl.Width + 1) *
								NewCellSize / CellSize) - 1;

							myControl.Height = ((myControl.Height + 1) *
								NewCellSize / CellSize) - 1;
						}
						else
						{
							myControl.Width = NewCellSize - 1;
							myControl.Height = NewCellSize - 1;
						}
					}
				}

				CellSize = NewCellSize;
				paCW.Width = ColCount * CellSize;
				paCW.Height = RowCount * CellSize;
			
				paCW.ResumeLayout();

				// Re-clamps the grid position, which may be out of range after the panel changed
				// size.
				CellScroll(0, 0);
			}
		}

		private void miExit_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show(
					"Данная версия программы не позволяет сохранять сделанные изменения. Продолжить без сохранения?", 
					"Выход", 
					MessageBoxButtons.YesNo, 
					MessageBoxIcon.Question, 
					MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				Close();
			}			
		}

		private void miAbout_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show(
				"Название: AltaLor PPC\nВерсия: 1.0.1\nСайт: altalor.com", 
				"О программе", 
				MessageBoxButtons.OK, 
				MessageBoxIcon.Information, 
				MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Moves the grid by whole cells, then clamps it. It is first kept from moving so far left
		/// or up that empty space shows at the right or bottom (reserving room for an enabled input
		/// panel), then kept at or below 0. Example: 240 px form and a 700 px grid allow X from
		/// -460 to 0. Because the upper clamp comes last, a grid smaller than the form stays at 0.
		/// </summary>
		private void CellScroll(short deltaX, short deltaY)
		{			
			ASPosition.X = paCW.Location.X + deltaX * CellSize;
			ASPosition.Y = paCW.Location.Y + deltaY * CellSize;

			if (ASPosition.X < this.Width - paCW.Width)
			{
				ASPosition.X = ClientSize.Width - paCW.Width;
			}
			int iAdd = 0;
			if (inputPanel1.Enabled)
			{
				iAdd = inputPanel1.Bounds.Height;
			}
			if (ASPosition.Y < this.Height - paCW.Height - iAdd)
			{
				ASPosition.Y = ClientSize.Height - paCW.Height - iAdd;
			}

			if (ASPosition.X > 0)
			{
				ASPosition.X = 0;
			}
			if (ASPosition.Y > 0)
			{
				ASPosition.Y = 0;
			}

			paCW.Location = ASPosition;
			this.Refresh();
		}

		/// <summary>
		/// Arrow keys scroll by one cell with the sign reversed, so Up moves the grid down and
		/// reveals rows above. Backspace steps focus back along the focused word and stops at its
		/// first cell without erasing a letter.
		/// </summary>
		private void Form1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Up)
			{
				CellScroll(0, 1);
			}
			else if (e.KeyCode == Keys.Down)
			{
				CellScroll(0, -1);
			}
			else if (e.KeyCode == Keys.Left)
			{
				CellScroll(1, 0);
			}
			else if (e.KeyCode == Keys.Right)
			{
				CellScroll(-1, 0);
			}
			else if (e.KeyCode == Keys.Back)
			{
				if (FocusedClue != null)
				{
					if (FocusedClue.Down)
					{
						if (FocusedCell.VPrev != null)
						{
							FocusedCell = FocusedCell.VPrev;
						}
					}
					else
					{
						if (FocusedCell.HPrev != null)
						{
							FocusedCell = FocusedCell.HPrev;
						}

					}
				}
				MakeFocusedVisible();	
				UpdatePlace(FocusedClue);
			}
		}

		private void Form1_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{

		}

		/// <summary>
		/// Letters and space are stored upper-cased in FocusedCell, which then advances along the
		/// focused word's direction; at the last cell focus stays put, so further keys overwrite
		/// it.
		/// </summary>
		private void Form1_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (Char.IsLetter(e.KeyChar) || e.KeyChar == ' ')
			{
				if (FocusedCell != null)
				{
					FocusedCell.Text = e.KeyChar.ToString().ToUpper();
					paHint.Hide();
					if (FocusedClue != null)
					{
						if (FocusedClue.Down)
						{
							if (FocusedCell.VNext != null)
							{
								FocusedCell = FocusedCell.VNext;
							}
						}
						else
						{
							if (FocusedCell.HNext != null)
							{
								FocusedCell = FocusedCell.HNext;
							}
						}
					}
					MakeFocusedVisible();				
					UpdatePlace(FocusedClue);
				}
			}
		}

		/// <summary>
		/// When the on-screen keyboard appears, the focused cell is scrolled above it; when it
		/// hides, CellScroll re-clamps to use the freed space.
		/// </summary>
		private void inputPanel1_EnabledChanged(object sender, EventArgs e)
		{
			if (inputPanel1.Enabled)
			{
				MakeFocusedVisible();	
			}
			else
			{
				CellScroll(0, 0);
			}
		}

		/// <summary>
		/// Walks one word from its StartCell through VNext or HNext, matching the clue's direction,
		/// calling Refresh on each cell's Parent; a null clue does nothing.
		/// </summary>
		private void UpdatePlace(CWCell AClue)
		{
			if (AClue != null)
			{
				CWCell cur = AClue.StartCell;
			
				if (AClue.Down)
				{				
					while (cur != null)
					{
						cur.Parent.Refresh();
						cur = cur.VNext;
					}
				}
				else
				{
					while (cur != null)
					{
						cur.Parent.Refresh();
						cur = cur.HNext;
					}
				}
			}
		}

		/// <summary>
		/// Shifts ASPosition in whole-cell steps until the focused cell's pixel rectangle lies
		/// inside the form, minus the input panel height when it is enabled. It then lets
		/// CellScroll clamp the result to the grid bounds.
		/// </summary>
		private void MakeFocusedVisible()
		{
			if (FocusedCell != null)
			{
				Point myCellPos = new Point(CellSize * FocusedCell.Own.X,
					CellSize * FocusedCell.Own.Y);

				while (ASPosition.X + myCellPos.X < 0)
				{
					ASPosition.X += CellSize;
				}
				while (ASPosition.Y + myCellPos.Y < 0)
				{
					ASPosition.Y += CellSize;
				}
				while (ASPosition.X + myCellPos.X + CellSize > this.Width)
				{
					ASPosition.X -= CellSize;
				}
				int iAdd = 0;
				if (inputPanel1.Enabled)
				{
					iAdd = inputPanel1.Bounds.Height;
				}
				while (ASPosition.Y + myCellPos.Y + CellSize > this.Height - iAdd)
				{
					ASPosition.Y -= CellSize;
				}

				// CellScroll is called only after a change, and it works from paCW.Location, so
				// the location must be set first.
				if (!paCW.Location.Equals(ASPosition))
				{
					paCW.Location = ASPosition;
					CellScroll(0, 0);
				}
			}
		}

		private void miOpen_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(
				"Данная версия программы не позволяет сохранять сделанные изменения. Продложить без сохранения?",
				"Открыть",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question,
				MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				if (openFileDialog1.ShowDialog() == DialogResult.OK)
				{
					pb.Value = 0;
					paPb.Show();
					// Each existing CWCell is disposed before reloading; CWCells already holds the
					// previous grid because the first activation loaded one.
					for (int i = CWCells.GetLength(0) - 1; i >= 0; i--)
					{
						if (CWCells[i] != null)
						{
							CWCells[i].Dispose();
						}
					}
					// Called directly rather than waiting for activation; the progress panel shown
					// above makes it parse the newly chosen file.
					Form1_Activated(sender, e);
				}
			}
		}
		#endregion
	}
}
