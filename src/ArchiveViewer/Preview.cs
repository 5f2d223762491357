/*
 * Renders a preview chart of the loaded archive into a bitmap and lets the user drag two vertical
 * cursors over it to pick a time range. DrawPreview draws the grid, one row of bars and ticks per
 * channel, start/stop flag lines and axis labels. It hands its bitmap back through an out
 * parameter and resets both cursors to the edges of the plotting area. The two DrawCursor
 * overloads clone the static previewBitmap field, paint the cursors on the clone, show it in
 * Form2's pictureBox1 and store the ordered start and stop times. Dragging runs through one
 * ManualResetEvent per cursor: MouseDown sets one, MouseMove polls it and redraws, and MouseUp
 * clears both, while lockPreview serialises access to the shared bitmap, rectangles and cursor
 * positions.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Globalization;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ArchiveViewer
{
	public static class Preview
	{
		/// <summary>
		/// Earlier of the two cursor times, written by both DrawCursor overloads after they order
		/// the pair.
		/// </summary>
		public static DateTime previewCursorStartDateTime;
		/// <summary>
		/// Later of the two cursor times; together with previewCursorStartDateTime it forms the
		/// selected block shown in label11.
		/// </summary>
		public static DateTime previewCursorStopDateTime;
		
		/// <summary>
		/// Base chart without cursors that both DrawCursor overloads clone under lockPreview.
		/// DrawPreview does not assign it, because its out parameter of the same name hides this
		/// field inside that method.
		/// </summary>
		public static Bitmap previewBitmap;
		/// <summary>
		/// Whole bitmap bounds, set by DrawPreview from the requested size.
		/// </summary>
		public static Rectangle previewRectangle;
		/// <summary>
		/// Plotting area inside the bitmap: a 61 px left margin for the channel labels, a 15 px top
		/// margin, and width and height reduced by 97 and 80 px to leave room on the right and for
		/// the date labels below.
		/// </summary>
		public static Rectangle previewAreaRectangle;
		/// <summary>
		/// X pixel of cursor 0 and cursor 1. DrawPreview reallocates it with the two area edges,
		/// and both DrawCursor overloads overwrite it.
		/// </summary>
		public static int[] cursorPositionInPx;
		
		/// <summary>
		/// 1 when the archive spans more seconds than area width times Interval, which allows
		/// dragging and draws the cursors in activeCursorColor; 0 otherwise.
		/// </summary>
		public static byte cursorEnabled;
		
		public static int status;
		public static string filePath;
		public static int fileLength;
		public static List<string> errorList;
		
		static Color backgroundColor = Color.FromArgb(81, 81, 81);
		static Color chartAreaBackgroundColor = Color.FromArgb(51, 51, 51);
		static Color axisColor = Color.FromArgb(180, 180, 180);
		static Color gridColor = Color.FromArgb(160, 160, 160);
		static Color foreColor = Color.FromArgb(240, 240, 240);
		
		/// <summary>
		/// Indexed by start/stop flag Code minus 1, so codes 1 to 4 map to the four entries.
		/// </summary>
		static Color[] flagColor = new Color[]{ Color.FromArgb(50, 205, 50), Color.FromArgb(255, 0, 0),
			Color.FromArgb(102, 205, 170), Color.FromArgb(255, 165, 0) };
		/// <summary>
		/// Entry 0 fills the bars for runs of status 0 to 2; entries 1 to 4 colour the tick drawn
		/// for a sample with that status.
		/// </summary>
		static Color[] statusColor = new Color[]{ Color.FromArgb(0, 162, 232), Color.FromArgb(255, 0, 0),
			Color.FromArgb(255, 0, 0), Color.FromArgb(0, 0, 0), Color.FromArgb(0, 0, 0) };
		
		/// <summary>
		/// Cursor colour while dragging is enabled; unactiveCursorColor is used when cursorEnabled
		/// is 0.
		/// </summary>
		static Color activeCursorColor = Color.FromArgb(255, 255, 255);
		static Color unactiveCursorColor = Color.FromArgb(0, 0, 0);
		
		/// <summary>
		/// Guards previewBitmap, the rectangles and cursorPositionInPx across DrawPreview, the
		/// DrawCursor overloads and the mouse handlers.
		/// </summary>
		public static object lockPreview = new object();
		/// <summary>
		/// One event per cursor, and a set event means that cursor is being dragged. Because the
		/// events reset manually, one stays set across MouseMove calls until MouseUp or DrawPreview
		/// resets it.
		/// </summary>
		static ManualResetEvent[] previewCursorMouseMove = new ManualResetEvent[]{ new ManualResetEvent(false), new ManualResetEvent(false) };
		
		/// <summary>
		/// Horizontal pixel extent of one bar in a channel row: start X and width.
		/// </summary>
		struct IntervalStruct
		{
			public int X;
			public int Width;
		}
		
		/// <summary>
		/// Draws the full chart at width by height and returns 0. If the bitmap or its Graphics
		/// cannot be created, it shows a message and returns 1 with a 1 by 1 bitmap. It reads the
		/// first and last Main.archiveStruct.DateTime entries, so times map to X linearly between
		/// those two.
		/// </summary>
		public static byte DrawPreview(int width, int height, out Bitmap previewBitmap)
		{
			lock(lockPreview)
		{
			// Количество значений одного канала
			int valueCount = Main.archiveStruct.DateTime.Length;
			
			// Начальное время
			DateTime timeMin = Main.archiveStruct.DateTime[0];
			// Конечное время
			DateTime timeMax = Main.archiveStruct.DateTime[valueCount - 1];
			
			// Начальное время в формате числа с плавающей запятой
			double oTimeMin = Main.archiveStruct.DateTime[0].ToOADate();
			// Конечное время в формате числа с плавающей запятой
			double oTimeMax = Main.archiveStruct.DateTime[valueCount - 1].ToOADate();
			
			previewRectangle = new Rectangle(0, 0, width, height);
			// Example: width 800 and height 500 give an area at (61, 15) that is 703 by 420 px.
			previewAreaRectangle = new Rectangle(61, 15, previewRectangle.Width - 97, previewRectangle.Height - 80);
			
			// Compares the archive span in whole seconds with area width times Interval. Example:
			// with a 703 px area and Interval 1, a span of up to 703 s sets cursorEnabled to 0 and
			// a longer span sets it to 1.
			if((int)(timeMax - timeMin).TotalSeconds <= previewAreaRectangle.Width * Main.archiveStruct.Interval)
			{
				Preview.cursorEnabled = 0;
			}
			else
			{
				Preview.cursorEnabled = 1;
			}
			
			Graphics g;
			try
			{
				// Here previewBitmap is the out parameter, not the static field.
				previewBitmap = new Bitmap(previewRectangle.Width, previewRectangle.Height);
				g = Graphics.FromImage(previewBitmap);
			}
			catch(OutOfMemoryException)
			{
				// The out parameter must be assigned before returning, so a 1 by 1 placeholder
				// goes back with the failure code.
				previewBitmap = new Bitmap(1, 1);
				Interface.MessageBoxFunc(Form1.SelfRef, "Ошибка выполнения операции, недостаточно оперативной памяти", "Внимание");
				return 1;
			}
			catch
			{
				previewBitmap = new Bitmap(1, 1);
				Interface.MessageBoxFunc(Form1.SelfRef, "Неизвестная ошибка", "Внимание");
				return 1;
			}
			
			// Шрифт, используемый при отрисовке
			Font defaultFont = new Font(SystemFonts.DefaultFont, FontStyle.Regular);
			
			// Brushes, pens and the font are created on each call and disposed at the end of the
			// successful path.
			Brush backgroundColorBrush = new SolidBrush(backgroundColor);
			Brush chartAreaBackgroundColorBrush = new SolidBrush(chartAreaBackgroundColor);
			Brush gridColorBrush = new SolidBrush(gridColor);
			Brush axisColorBrush = new SolidBrush(axisColor);
			Brush foreColorBrush = new SolidBrush(foreColor);
			
			Brush[] flagColorBrush = new Brush[4];
			Brush[] statusColorBrush = new Brush[5];
			Pen[] flagColorPen = new Pen[4];
			Pen[] statusColorPen = new Pen[5];
			
			for(byte i = 0; i < 4; ++i)
			{
				flagColorBrush[i] = new SolidBrush(Preview.flagColor[i]);
				flagColorPen[i] = new Pen(flagColorBrush[i], 1);
			}
			
			for(byte i = 0; i < 5; ++i)
			{
				statusColorBrush[i] = new SolidBrush(Preview.statusColor[i]);
				statusColorPen[i] = new Pen(statusColorBrush[i], 1);
			}
			
			Pen gridColorPen = new Pen(gridColorBrush, 1);
			Pen axisColorPen = new Pen(axisColorBrush, 1);
			Pen chartAreaBackgroundColorPen = new Pen(chartAreaBackgroundColorBrush, 1);
			
			// The background goes first and the darker plotting area on top of it; every later
			// layer draws over both.
			g.FillRectangle(backgroundColorBrush, previewRectangle);
			g.FillRectangle(chartAreaBackgroundColorBrush, previewAreaRectangle.X, previewAreaRectangle.Y, previewAreaRectangle.Width, previewAreaRectangle.Height);
			
			// Отрисовка сетки
			// Вертикальные линии
			Point a, b;
			a = new Point();
			b = new Point();
			float verticalIntervalFloat, horizontalIntervalFloat;
			// The area is split into 15 columns and 25 rows, and each of the 24 channel rows sits
			// on one horizontal grid line.
			verticalIntervalFloat = (float)previewAreaRectangle.Width / 15;
			horizontalIntervalFloat = (float)previewAreaRectangle.Height / 25;
			a.Y = previewAreaRectangle.Y;
			// Vertical lines run 3 px below the area bottom to form ticks for the date labels.
			b.Y = previewAreaRectangle.Y + previewAreaRectangle.Height + 3;
			// i starts at 1 because the line at i = 0 falls on the Y axis, which is drawn later.
			for(byte i = 1; i <= 15; ++i)
			{
				a.X = b.X = (int)(previewAreaRectangle.X + verticalIntervalFloat * i);
				g.DrawLine(gridColorPen, a, b);
			}
			
			// Горизонтальные линии
			a.X = previewAreaRectangle.X - 3;
			b.X = previewAreaRectangle.X + previewAreaRectangle.Width;
			for(byte i = 1; i <= 24; ++i)
			{
				a.Y = b.Y = (int)(previewAreaRectangle.Y + previewAreaRectangle.Height - horizontalIntervalFloat * i);
				g.DrawLine(gridColorPen, a, b);
			}
			
			// Вертикальные вспомогательные линии
			a.Y = previewAreaRectangle.Y;
			b.Y = previewAreaRectangle.Y + previewAreaRectangle.Height;
			// Nine subdivisions per column, drawn in the area background colour. Where they cross
			// the horizontal grid lines they overwrite those pixels and break the lines into
			// segments.
			for(byte i = 0; i < 15; ++i)
			{
				for(byte j = 1; j < 10; ++j)
				{
					a.X = b.X = (int)(previewAreaRectangle.X + verticalIntervalFloat * i + verticalIntervalFloat / 10 * j);
					g.DrawLine(chartAreaBackgroundColorPen, a, b);
				}
			}
			
			//Горизонтальные вспомогательные линии
			a.X = previewAreaRectangle.X;
			b.X = previewAreaRectangle.X + previewAreaRectangle.Width;
			// Four subdivisions per row, also in the background colour, break the vertical grid
			// lines the same way. Example: with a row height of 16.8 px the cuts fall 3.36 px
			// apart.
			for(byte i = 0; i <= 24; ++i)
			{
				for(byte j = 1; j < 5; ++j)
				{
					a.Y = b.Y = (int)(previewAreaRectangle.Y + previewAreaRectangle.Height - horizontalIntervalFloat * i - horizontalIntervalFloat / 5 * j);
					g.DrawLine(chartAreaBackgroundColorPen, a, b);
				}
				g.DrawLine(chartAreaBackgroundColorPen, a, b);
			}
			
			// Отрисовка данных канала
			for(int i = 0; i < Main.archiveStruct.ChannelCount; ++i)
			{
				// For each channel, this collects runs of samples with status 0 to 2 as pixel
				// bars. shift walks StartStopFlagStructs in step with the sample index j, and a
				// flag is examined only when its Index equals the current j, so flags must come in
				// ascending Index order for later ones to be reached.
				int shift = 0;
				List<IntervalStruct> marks = new List<IntervalStruct>();
				// sMin is the first sample of the open run, or -1 when no run is open; sMax is the
				// last sample with status 0 to 2 seen in that run.
				int sMin = -1, sMax = -1;
				for(int j = 0; j < valueCount; ++j)
				{
					// Once every flag has been consumed, the else branch applies the plain run
					// rules to the remaining samples.
					if(shift < Main.archiveStruct.StartStopFlagStructs.Length)
					{
						if(Main.archiveStruct.StartStopFlagStructs[shift].Index != j)
						{
							// Plain rules: status 0 to 2 opens or extends a run, and status 3 or
							// higher closes it at sMax. A negative status leaves the run
							// unchanged.
							if(sMin == -1 && Main.archiveStruct.ChannelStructs[i].Status[j] >= 0 && Main.archiveStruct.ChannelStructs[i].Status[j] <= 2)
							{
								// Первый ok в интервале
								sMin = sMax = j;
							}
							else if(sMin != -1 && Main.archiveStruct.ChannelStructs[i].Status[j] >= 0 && Main.archiveStruct.ChannelStructs[i].Status[j] <= 2)
							{
								// Другие ok, но нам не выгодно выделять первый ok значений 0 статуса в точку, поэтому надо взять конечный в интервале.
								sMax = j;
							}
							else if(sMin != -1 && Main.archiveStruct.ChannelStructs[i].Status[j] >= 3)
							{
								// Не ok, интервал закновен
								IntervalStruct tempMark = new IntervalStruct();
								// The left edge is the run's start time mapped to pixels and
								// rounded up. Example: with area X 61 and width 703, a sample at
								// half the span gives 61 + 351.5, so X = 413.
								tempMark.X = (int)(Math.Ceiling(previewAreaRectangle.X + previewAreaRectangle.Width * (Main.archiveStruct.DateTime[sMin].ToOADate() - oTimeMin) / (oTimeMax - oTimeMin)));
								// The width spans sMin to sMax, the last good sample, so the bar
								// stops before the failing sample; a run of one sample gets width
								// 0.
								tempMark.Width = (int)(Math.Ceiling((previewAreaRectangle.Width * (Main.archiveStruct.DateTime[sMax].ToOADate() - Main.archiveStruct.DateTime[sMin].ToOADate()) / (oTimeMax - oTimeMin))));
								marks.Add(tempMark);
								
								sMin = -1;
							}
						}
						else
						{
							// At a flag with code 1 or 3, the sample follows the plain rules.
							if(Main.archiveStruct.StartStopFlagStructs[shift].Code == 1 || Main.archiveStruct.StartStopFlagStructs[shift].Code == 3)
							{
								if(sMin == -1 && Main.archiveStruct.ChannelStructs[i].Status[j] >= 0 && Main.archiveStruct.ChannelStructs[i].Status[j] <= 2)
								{
									// Первый ok в интервале
									sMin = sMax = j;
								}
								else if(sMin != -1 && Main.archiveStruct.ChannelStructs[i].Status[j] >= 0 && Main.archiveStruct.ChannelStructs[i].Status[j] <= 2)
								{
									// Другие ok, но нам не выгодно выделять первый ok значений 0 статуса в точку, поэтому надо взять конечный в интервале.
									sMax = j;
								}
								else if(sMin != -1 && Main.archiveStruct.ChannelStructs[i].Status[j] >= 3)
								{
									// Не ok, интервал закновен
									IntervalStruct tempMark = new IntervalStruct();
									tempMark.X = (int)(Math.Ceiling(previewAreaRectangle.X + previewAreaRectangle.Width * (Main.archiveStruct.DateTime[sMin].ToOADate() - oTimeMin) / (oTimeMax - oTimeMin)));
									tempMark.Width = (int)(Math.Ceiling((previewAreaRectangle.Width * (Main.archiveStruct.DateTime[sMax].ToOADate() - Main.archiveStruct.DateTime[sMin].ToOADate()) / (oTimeMax - oTimeMin))));
									marks.Add(tempMark);
									
									sMin = -1;
								}
							}
							else if(Main.archiveStruct.StartStopFlagStructs[shift].Code == 2 || Main.archiveStruct.StartStopFlagStructs[shift].Code == 4)
							{
								// At a flag with code 2 or 4, an open run ends at this sample
								// whatever its status, and no new run starts here. With no run
								// open, or at a flag with any other code, the sample is skipped.
								if(sMin != -1)
								{
									// Конечный ok в интервале
									sMax = j;
									
									// Интервал закновен
									IntervalStruct tempMark = new IntervalStruct();
									tempMark.X = (int)(Math.Ceiling(previewAreaRectangle.X + previewAreaRectangle.Width * (Main.archiveStruct.DateTime[sMin].ToOADate() - oTimeMin) / (oTimeMax - oTimeMin)));
									tempMark.Width = (int)(Math.Ceiling((previewAreaRectangle.Width * (Main.archiveStruct.DateTime[sMax].ToOADate() - Main.archiveStruct.DateTime[sMin].ToOADate()) / (oTimeMax - oTimeMin))));
									marks.Add(tempMark);
									
									sMin = -1;
								}
							}
							// The flag is consumed after its sample, whichever branch ran.
							++shift;
						}
					}
					else
					{
						if(sMin == -1 && Main.archiveStruct.ChannelStructs[i].Status[j] >= 0 && Main.archiveStruct.ChannelStructs[i].Status[j] <= 2)
						{
							// Первый ok в интервале
							sMin = sMax = j;
						}
						else if(sMin != -1 && Main.archiveStruct.ChannelStructs[i].Status[j] >= 0 && Main.archiveStruct.ChannelStructs[i].Status[j] <= 2)
						{
							// Другие ok, но нам не выгодно выделять первый ok значений 0 статуса в точку, поэтому надо взять конечный в интервале.
							sMax = j;
						}
						else if(sMin != -1 && Main.archiveStruct.ChannelStructs[i].Status[j] >= 3)
						{
							// Не ok, интервал закновен
							IntervalStruct tempMark = new IntervalStruct();
							tempMark.X = (int)(Math.Ceiling(previewAreaRectangle.X + previewAreaRectangle.Width * (Main.archiveStruct.DateTime[sMin].ToOADate() - oTimeMin) / (oTimeMax - oTimeMin)));
							tempMark.Width = (int)(Math.Ceiling((previewAreaRectangle.Width * (Main.archiveStruct.DateTime[sMax].ToOADate() - Main.archiveStruct.DateTime[sMin].ToOADate()) / (oTimeMax - oTimeMin))));
							marks.Add(tempMark);
							
							sMin = -1;
						}
					}
				}
				// A run still open after the last sample is closed at the last archive time rather
				// than at sMax, so its bar reaches the right end of the area.
				if(sMin != -1)
				{
					// Интервал закновен
					IntervalStruct tempMark = new IntervalStruct();
					tempMark.X = (int)(Math.Ceiling(previewAreaRectangle.X + previewAreaRectangle.Width * (Main.archiveStruct.DateTime[sMin].ToOADate() - oTimeMin) / (oTimeMax - oTimeMin)));
					tempMark.Width = (int)(Math.Ceiling((previewAreaRectangle.Width * (Main.archiveStruct.DateTime[valueCount - 1].ToOADate() - Main.archiveStruct.DateTime[sMin].ToOADate()) / (oTimeMax - oTimeMin))));
					marks.Add(tempMark);
				}
				
				// Отрисовка меток
				int realY;
				
				// The row for ChannelNumber n lies on horizontal grid line n + 1, whose label
				// reads n + 1. Example: ChannelNumber 0 with a row height of 16.8 px in an area
				// from 15 to 435 gives 435 - 16.8 = 418.2, cast to 418.
				realY = (int)(previewAreaRectangle.Y + previewAreaRectangle.Height - horizontalIntervalFloat * (Main.archiveStruct.ChannelStructs[i].ChannelNumber + 1));
				for(int j = 0; j < marks.Count; ++j)
				{
					// Bars are 4 px tall and centred on the row.
					g.FillRectangle(statusColorBrush[0], marks[j].X, realY - 2, marks[j].Width, 4);
				}
				// Ticks are drawn over the bars: each sample with status 1 to 4 gets a 5 px
				// vertical mark in that status's colour, so a run of status 0 shows as a plain
				// bar.
				for(int j = 0; j < valueCount; ++j)
				{
					if(Main.archiveStruct.ChannelStructs[i].Status[j] >= 1 && Main.archiveStruct.ChannelStructs[i].Status[j] <= 4)
					{
						int realX = (int)(Math.Ceiling(previewAreaRectangle.X + previewAreaRectangle.Width * (Main.archiveStruct.DateTime[j].ToOADate() - oTimeMin) / (oTimeMax - oTimeMin)));
						g.DrawLine(statusColorPen[Main.archiveStruct.ChannelStructs[i].Status[j]], realX, realY - 2, realX, realY + 2);
					}
				}
			}
			
			// Отрисовка меток СТАРТ/ОСТАНОВ
			for(int i = 0; i < Main.archiveStruct.StartStopFlagStructs.Length; ++i)
			{
				// Flags with codes 1 to 4 are drawn as full-height lines over the channel data,
				// coloured by Code - 1; flags with other codes are not drawn.
				if(Main.archiveStruct.StartStopFlagStructs[i].Code >= 1 && Main.archiveStruct.StartStopFlagStructs[i].Code <= 4)
				{
					double realX = previewAreaRectangle.X + previewAreaRectangle.Width * (Main.archiveStruct.StartStopFlagStructs[i].DateTime.ToOADate() - oTimeMin) / (oTimeMax - oTimeMin);
					g.DrawLine(flagColorPen[Main.archiveStruct.StartStopFlagStructs[i].Code - 1], (int)realX, previewAreaRectangle.Y, (int)realX, previewAreaRectangle.Y + previewAreaRectangle.Height);
				}
			}
			
			// Отрисовка осей X и Y
			g.DrawLine(axisColorPen, previewAreaRectangle.X - 5, previewAreaRectangle.Y + previewAreaRectangle.Height, previewAreaRectangle.X + previewAreaRectangle.Width, previewAreaRectangle.Y + previewAreaRectangle.Height);
			g.DrawLine(axisColorPen, previewAreaRectangle.X, previewAreaRectangle.Y, previewAreaRectangle.X, previewAreaRectangle.Y + previewAreaRectangle.Height + 5);
			
			// Отрисовка надписей осей X и Y
			g.DrawString("Дата/Время", defaultFont, foreColorBrush, previewAreaRectangle.X + previewAreaRectangle.Width / 2 - 30, previewAreaRectangle.Y + previewAreaRectangle.Height + 45);
			// Sixteen date labels are placed at evenly spaced times, one per vertical grid line,
			// including the Y axis at i = 0.
			TimeSpan ts = timeMax - timeMin;
			double totalSeconds = ts.TotalSeconds;
			for(int i = 0; i <= 15; ++i)
			{
				DateTime tempTime = timeMin.AddSeconds(totalSeconds / 15 * i);
				// The measured width centres each two-line label on its grid line.
				int textWidth = (int)(g.MeasureString(tempTime.ToString("dd.MM.yy\nHH:mm:ss", CultureInfo.InvariantCulture), defaultFont).Width);
				g.DrawString(tempTime.ToString("dd.MM.yy\nHH:mm:ss", CultureInfo.InvariantCulture), defaultFont, foreColorBrush, previewAreaRectangle.X - textWidth / 2 + verticalIntervalFloat * i, previewAreaRectangle.Y + previewAreaRectangle.Height + 8);
			}
			for(byte i = 1; i < 25; ++i)
			{
				// The text top sits 7 px above the grid line so the label lines up with its row,
				// inside the 61 px left margin.
				g.DrawString("Канал " + i.ToString(CultureInfo.InvariantCulture), defaultFont, foreColorBrush, previewAreaRectangle.X - 55, previewAreaRectangle.Y + previewAreaRectangle.Height - horizontalIntervalFloat * i - 7);
			}
			
			g.Save();
			
			// Any drag in progress is cancelled, because the cursor pixels below are reset for the
			// new geometry.
			Preview.previewCursorMouseMove[0].Reset();
			Preview.previewCursorMouseMove[1].Reset();
			
			// The cursors start at the left and right area edges, which selects the whole archive.
			cursorPositionInPx = new int[2];
			cursorPositionInPx[0] = previewAreaRectangle.X;
			cursorPositionInPx[1] = previewAreaRectangle.X + previewAreaRectangle.Width;
			
			backgroundColorBrush.Dispose();
			chartAreaBackgroundColorBrush.Dispose();
			gridColorBrush.Dispose();
			axisColorBrush.Dispose();
			foreColorBrush.Dispose();
			for(byte i = 0; i < 4; ++i)
			{
				flagColorBrush[i].Dispose();
				flagColorPen[i].Dispose();
			}
			for(byte i = 0; i < 5; ++i)
			{
				statusColorBrush[i].Dispose();
				statusColorPen[i].Dispose();
			}
			gridColorPen.Dispose();
			axisColorPen.Dispose();
			chartAreaBackgroundColorPen.Dispose();
			defaultFont.Dispose();
			g.Dispose();
			
			// Success code.
			return 0;
		}
		}
		
		/// <summary>
		/// Draws both cursors at the given X pixels on a copy of the static previewBitmap, shows
		/// the copy in Form2.SelfRef.pictureBox1, stores the pixels in the static
		/// cursorPositionInPx and converts them into the selected start and stop times.
		/// </summary>
		public static void DrawCursor(PictureBox pictureBox, int[] cursorPositionInPx)
		{
			Bitmap newImage;
			Graphics g;
			DateTime startTime = Main.archiveStruct.DateTime[0];
			DateTime stopTime = Main.archiveStruct.DateTime[Main.archiveStruct.DateTime.Length - 1];
			DateTime[] cursorDateTimePosition = new DateTime[2];
			// The archive span in seconds, used to turn a pixel offset back into a time.
			double timeTotalSeconds = (stopTime - startTime).TotalSeconds;
			
			Brush cursorBrush;
			Pen cursorPen;
			
			lock(lockPreview)
			{
				try
				{
					// Drawing on a clone keeps the base chart free of cursors, so each redraw
					// starts from a clean copy.
					newImage = (Bitmap)(previewBitmap.Clone());
					g = Graphics.FromImage(newImage);
				}
				catch(OutOfMemoryException)
				{
					MessageBox.Show("Ошибка выполнения операции, недостаточно оперативной памяти", "Внимание", MessageBoxButtons.OK);
					return;
				}
				catch
				{
					MessageBox.Show(Form2.SelfRef, "Неизвестная ошибка", "Внимание", MessageBoxButtons.OK);
					return;
				}
				
				if(Preview.cursorEnabled == 1)
				{
					cursorBrush = new SolidBrush(Preview.activeCursorColor);
				}
				else
				{
					cursorBrush = new SolidBrush(Preview.unactiveCursorColor);
				}
				cursorPen = new Pen(cursorBrush, 1);
				
				// Each cursor is a full-height line with a 5 px triangle above and below the area,
				// each triangle's apex touching the area edge.
				for(byte i = 0; i < 2; ++i)
				{
					g.DrawLine(cursorPen, cursorPositionInPx[i], Preview.previewAreaRectangle.Y, cursorPositionInPx[i], Preview.previewAreaRectangle.Y + Preview.previewAreaRectangle.Height);
					g.FillPolygon(cursorBrush, new Point[]
					   {
					    	new Point(cursorPositionInPx[i] - 5, Preview.previewAreaRectangle.Y - 5),
					    	new Point(cursorPositionInPx[i], Preview.previewAreaRectangle.Y),
					    	new Point(cursorPositionInPx[i] + 5, Preview.previewAreaRectangle.Y - 5),
					   });
					g.FillPolygon(cursorBrush, new Point[]
					   {
					    	new Point(cursorPositionInPx[i] - 5, Preview.previewAreaRectangle.Y + Preview.previewAreaRectangle.Height + 5),
					    	new Point(cursorPositionInPx[i], Preview.previewAreaRectangle.Y + Preview.previewAreaRectangle.Height),
					    	new Point(cursorPositionInPx[i] + 5, Preview.previewAreaRectangle.Y + Preview.previewAreaRectangle.Height + 5),
					   });
					
					// The parameter hides the static array of the same name, so the Preview prefix
					// is needed to write the static positions that the mouse handlers read.
					Preview.cursorPositionInPx[i] = cursorPositionInPx[i];
					
					// This is the inverse of the pixel mapping. Example: a 3600 s span, area X 61,
					// width 703 and a cursor at 412 give 3600 × 351 / 703 ≈ 1797 s after the first
					// time.
					cursorDateTimePosition[i] = startTime.AddSeconds(timeTotalSeconds * (float)(cursorPositionInPx[i] - Preview.previewAreaRectangle.X) / Preview.previewAreaRectangle.Width);
				}
				
				// Отображение выбранного интервала
				g.Save();
				// The previous cursor image is disposed before it is replaced, since every call
				// makes a new full-size clone.
				if(Form2.SelfRef.pictureBox1.BackgroundImage != null)
				{
					Form2.SelfRef.pictureBox1.BackgroundImage.Dispose();
				}
				Form2.SelfRef.pictureBox1.BackgroundImage = newImage;
				// The cursors can cross while dragging, so the pair is ordered before it is stored
				// as start and stop.
				if(cursorDateTimePosition[0] <= cursorDateTimePosition[1])
				{
					Preview.previewCursorStartDateTime = cursorDateTimePosition[0];
					Preview.previewCursorStopDateTime = cursorDateTimePosition[1];
				}
				else
				{
					Preview.previewCursorStartDateTime = cursorDateTimePosition[1];
					Preview.previewCursorStopDateTime = cursorDateTimePosition[0];
				}
				Form2.SelfRef.label11.Text = "Выбранный блок: " + Preview.previewCursorStartDateTime.ToString("dd.MM.yy HH:mm:ss", CultureInfo.InvariantCulture) + " / " + Preview.previewCursorStopDateTime.ToString("dd.MM.yy HH:mm:ss", CultureInfo.InvariantCulture);
				
				cursorBrush.Dispose();
				cursorPen.Dispose();
				g.Dispose();
			}
		}
		
		/// <summary>
		/// Positions the cursors from two times instead of pixels. Each time is mapped to X,
		/// written into the static cursorPositionInPx and drawn as in the pixel overload, and the
		/// given times themselves become the start and stop times.
		/// </summary>
		public static void DrawCursor(PictureBox pictureBox, DateTime[] cursorDateTimePosition)
		{
			Bitmap newImage;
			Graphics g;
			DateTime startTime = Main.archiveStruct.DateTime[0];
			DateTime stopTime = Main.archiveStruct.DateTime[Main.archiveStruct.DateTime.Length - 1];
			int[] cursorXpositionInPx = new int[2];
			
			lock(lockPreview)
			{
				try
				{
					newImage = (Bitmap)(previewBitmap.Clone());
					g = Graphics.FromImage(newImage);
				}
				catch(OutOfMemoryException)
				{
					MessageBox.Show("Ошибка выполнения операции, недостаточно оперативной памяти", "Внимание", MessageBoxButtons.OK);
					return;
				}
				catch
				{
					MessageBox.Show(Form2.SelfRef, "Неизвестная ошибка", "Внимание", MessageBoxButtons.OK);
					return;
				}
				
				Brush cursorBrush;
				if(Preview.cursorEnabled == 1)
				{
					cursorBrush = new SolidBrush(Preview.activeCursorColor);
				}
				else
				{
					cursorBrush = new SolidBrush(Preview.unactiveCursorColor);
				}
				Pen cursorPen = new Pen(cursorBrush, 1);
				
				for(byte i = 0; i < 2; ++i)
				{
					// This truncates instead of rounding up as DrawPreview does, so a cursor can
					// land one pixel left of a bar edge that has the same time. Example: a time at
					// a quarter of the span, with area X 61 and width 703, gives 61 + 175.75,
					// stored as 236. Times outside the archive map outside the area, because
					// nothing clamps them.
					cursorPositionInPx[i] = cursorXpositionInPx[i] = (int)(Preview.previewAreaRectangle.X + Preview.previewAreaRectangle.Width * (cursorDateTimePosition[i].ToOADate() - startTime.ToOADate()) / (stopTime.ToOADate() - startTime.ToOADate()));
					
					g.DrawLine(cursorPen, cursorXpositionInPx[i], Preview.previewAreaRectangle.Y, cursorXpositionInPx[i], Preview.previewAreaRectangle.Y + Preview.previewAreaRectangle.Height);
					g.FillPolygon(cursorBrush, new Point[]
					   {
					    	new Point(cursorXpositionInPx[i] - 5, Preview.previewAreaRectangle.Y - 5),
					    	new Point(cursorXpositionInPx[i], Preview.previewAreaRectangle.Y),
					    	new Point(cursorXpositionInPx[i] + 5, Preview.previewAreaRectangle.Y - 5),
					   });
					g.FillPolygon(cursorBrush, new Point[]
					   {
					    	new Point(cursorXpositionInPx[i] - 5, Preview.previewAreaRectangle.Y + Preview.previewAreaRectangle.Height + 5),
					    	new Point(cursorXpositionInPx[i], Preview.previewAreaRectangle.Y + Preview.previewAreaRectangle.Height),
					    	new Point(cursorXpositionInPx[i] + 5, Preview.previewAreaRectangle.Y + Preview.previewAreaRectangle.Height + 5),
					   });
				}
				
				// Отображение выбранного интервала
				g.Save();
				if(Form2.SelfRef.pictureBox1.BackgroundImage != null)
				{
					Form2.SelfRef.pictureBox1.BackgroundImage.Dispose();
				}
				Form2.SelfRef.pictureBox1.BackgroundImage = newImage;
				// The pair is ordered the same way as in the pixel overload.
				if(cursorDateTimePosition[0] <= cursorDateTimePosition[1])
				{
					Preview.previewCursorStartDateTime = cursorDateTimePosition[0];
					Preview.previewCursorStopDateTime = cursorDateTimePosition[1];
				}
				else
				{
					Preview.previewCursorStartDateTime = cursorDateTimePosition[1];
					Preview.previewCursorStopDateTime = cursorDateTimePosition[0];
				}
				Form2.SelfRef.label11.Text = "Выбранный блок: " + Preview.previewCursorStartDateTime.ToString("dd.MM.yy HH:mm:ss", CultureInfo.InvariantCulture) + " / " + Preview.previewCursorStopDateTime.ToString("dd.MM.yy HH:mm:ss", CultureInfo.InvariantCulture);
				
				cursorBrush.Dispose();
				cursorPen.Dispose();
				g.Dispose();
			}
		}

		/// <summary>
		/// Starts a drag only when cursors are enabled and the press is within 5 px horizontally of
		/// a cursor, at a height within the area or its 5 px triangles. Cursor 0 is tested first,
		/// so when both cursors overlap, cursor 0 is grabbed.
		/// </summary>
		public static void previewChart_MouseDown(object sender, MouseEventArgs e)
		{
			if(Preview.cursorEnabled == 1)
			{
				Point mouseActionPosition = new Point(e.X, e.Y);
				Rectangle tempPreviewAreaRectangle;
				// Проверочка высоты курсора
				lock(lockPreview)
				{
					// The rectangle is copied under the lock so the checks below use one
					// consistent value.
					tempPreviewAreaRectangle = Preview.previewAreaRectangle;
				}
				if((mouseActionPosition.Y >= tempPreviewAreaRectangle.Y - 5) && (mouseActionPosition.Y <= tempPreviewAreaRectangle.Y + tempPreviewAreaRectangle.Height + 5))
				{
					for(byte i = 0; i < 2; ++i)
					{
						if(Math.Abs(mouseActionPosition.X - Preview.cursorPositionInPx[i]) <= 5)
						{
							Preview.previewCursorMouseMove[i].Set();
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// While a cursor's event is set, moves that cursor to the mouse X, clamped to the area,
		/// and redraws. Only MouseDown sets the events, and only when cursorEnabled is 1.
		/// </summary>
		public static void previewChart_MouseMove(object sender, MouseEventArgs e)
		{
			Point mouseActionPosition = new Point(e.X, e.Y);
			Rectangle tempPreviewAreaRectangle;
			lock(lockPreview)
			{
				tempPreviewAreaRectangle = Preview.previewAreaRectangle;
			}
			for(byte i = 0; i < Preview.previewCursorMouseMove.Length; ++i)
			{
				// A zero timeout only tests the event state, so the UI thread is never blocked.
				if(Preview.previewCursorMouseMove[i].WaitOne(TimeSpan.Zero))
				{
					// Both positions are copied so the other cursor keeps its place when
					// DrawCursor stores the pair.
					int[] cursorPositionInPx = new int[2];
					lock(lockPreview)
					{
						cursorPositionInPx[0] = Preview.cursorPositionInPx[0];
						cursorPositionInPx[1] = Preview.cursorPositionInPx[1];
					}
					if((mouseActionPosition.X >= tempPreviewAreaRectangle.X) && (mouseActionPosition.X <= tempPreviewAreaRectangle.X + tempPreviewAreaRectangle.Width))
					{
						cursorPositionInPx[i] = mouseActionPosition.X;
					}
					else if(mouseActionPosition.X < tempPreviewAreaRectangle.X)
					{
						// Example: with area X 61 and mouse X 20, the cursor goes to 61; past the
						// right edge it is pinned at X plus width.
						cursorPositionInPx[i] = tempPreviewAreaRectangle.X;
					}
					else
					{
						cursorPositionInPx[i] = tempPreviewAreaRectangle.X + tempPreviewAreaRectangle.Width;
					}
					DrawCursor(Form2.SelfRef.pictureBox1, cursorPositionInPx);
					// Only one cursor moves per event.
					break;
				}
			}
		}
		
		/// <summary>
		/// Releasing the button ends the drag of either cursor.
		/// </summary>
		public static void previewChart_MouseUp(object sender, MouseEventArgs e)
		{
			Preview.previewCursorMouseMove[0].Reset();
			Preview.previewCursorMouseMove[1].Reset();
		}
	}
}
