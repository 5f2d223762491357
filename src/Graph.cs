/*
 * Draws an archive chart into a cached bitmap: channel traces, setpoint state bands and event
 * flags. It also handles the mouse and wheel gestures that zoom, scroll and move cursors over that
 * chart. DrawArchive rebuilds chartBitmap under lockChart and records the layout rectangles and
 * zoom flags that the mouse handlers later read. It then posts a clone of the bitmap to the form
 * through Form1.SelfRef.BeginInvoke. DrawCursor and the rubber-band preview paint on fresh clones
 * of chartBitmap, so DrawArchive must have run first. Zoom and scroll gestures never redraw
 * directly; they write new bounds into Main fields under Main.lockChartArchiveParametrs and set
 * Main.zoomEvent, xscrollEvent or yscrollEvent, while ManualResetEvents carry drag state from
 * MouseDown through MouseMove to MouseUp.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace ArchiveViewer {
	/// <summary>
	/// Every member is static, so the bitmap, the layout rectangles and the zoom flags are shared
	/// by every caller. DrawArchive writes them while holding lockChart, and the mouse handlers
	/// read them under the same lock.
	/// </summary>
	public static class Graph {

		/// <summary>
		/// The left margin is wide enough for the value labels, the setpoint labels drawn at
		/// chartAreaRectangle.X - 67 and the rotated Y title drawn at X - 90. The top padding of 15
		/// px holds the horizontal scroll bar and is also reused as the row pitch between the
		/// setpoint bands.
		/// </summary>
		public const int CHARTAREA_LEFT_PADDING = 100;
		public const int CHARTAREA_RIGHT_PADDING = 25;
		public const int CHARTAREA_TOP_PADDING = 15;

		/// <summary>
		/// Used twice. It is the margin below chartAreaRectangle that holds the date labels and the
		/// X title, and it is also a strip inside chartAreaRectangle below the value axis. So the
		/// plotting height for values is always chartAreaRectangle.Height -
		/// CHARTAREA_BOTTOM_PADDING.
		/// </summary>
		public const int CHARTAREA_BOTTOM_PADDING = 65;

		/// <summary>
		/// Minimum X span, counted in archive intervals: zooming stops at CHARTAREA_MIN_WIDTH *
		/// Main.archiveStruct.Interval seconds. For example, an Interval of 10 s gives a narrowest
		/// view of 8900 s.
		/// </summary>
		public const int CHARTAREA_MIN_WIDTH = 890;

		/// <summary>
		/// Corners of the rubber-band zoom frame in mode 2. Index 0 is set on MouseDown, index 1 is
		/// updated on each MouseMove, and zoomRectangle is the normalised box between them. MouseUp
		/// consumes the box and zeroes its size.
		/// </summary>
		private static Point[] zoomPoint = new Point[2];
		private static Rectangle zoomRectangle = new Rectangle(0, 0, 0, 0);

		/// <summary>
		/// Fixed palette for the frame, plot area, axes, grid, text and scroll bars. The plot area
		/// fill colour is also the pen used for the minor lines, so those lines only show where
		/// they cut through earlier drawing.
		/// </summary>
		private static Color backgroundColor = Color.FromArgb(81, 81, 81);
		private static Color chartAreaBackgroundColor = Color.FromArgb(51, 51, 51);
		private static Color axisColor = Color.FromArgb(180, 180, 180);
		private static Color gridColor = Color.FromArgb(160, 160, 160);
		private static Color foreColor = Color.FromArgb(240, 240, 240);
		private static Color scrollBarContour = Color.FromArgb(0, 0, 0);
		private static Color scrollBarThumb = Color.FromArgb(41, 41, 41);
		/// <summary>
		/// Indexed by flag Code - 1, so only codes 1 to 4 have a colour; DrawArchive skips every
		/// other code.
		/// </summary>
		public static Color[] flagColor = new Color[]{Color.FromArgb(50, 205, 50), Color.FromArgb(255, 0, 0),
			Color.FromArgb(102, 205, 170), Color.FromArgb(255, 165, 0)};
		/// <summary>
		/// One colour per cursor: index 0 for the first cursor and index 1 for the second.
		/// </summary>
		private static Color[] cursorColor = new Color[] { Color.FromArgb(255, 0, 0), Color.FromArgb(0, 0, 255) };
		/// <summary>
		/// Indexed by setpoint bit number 0 to 3, which is also the band row counted up from the
		/// bottom of the chart area.
		/// </summary>
		public static Color[] setpointColor = new Color[]{Color.FromArgb(255, 127, 39), Color.FromArgb(0, 162, 238),
			Color.FromArgb(0, 162, 238), Color.FromArgb(255, 127, 39)}; 

		/// <summary>
		/// Replaced on every successful DrawArchive and null before the first one. Other code only
		/// clones it, and does so while holding lockChart, so it never reads a bitmap that
		/// DrawArchive is in the middle of disposing or rebuilding.
		/// </summary>
		public static Bitmap chartBitmap;
		/// <summary>
		/// chartRectangle spans the whole picture box, and chartAreaRectangle is that box minus the
		/// four paddings. The scroll-bar and thumb rectangles are recomputed only while the
		/// matching zoom flag is 1, so they can hold values from an older layout; MouseDown checks
		/// the zoom flag before using them.
		/// </summary>
		public static Rectangle chartRectangle;
		public static Rectangle chartAreaRectangle;
		public static Rectangle vscrollRectangle;
		public static Rectangle hscrollRectangle;
		public static Rectangle vthumbRectangle;
		public static Rectangle hthumbRectangle;

		/// <summary>
		/// DrawArchive sets both flags by comparing the view with the full range: xZoomFlag against
		/// xMin/xMax, yZoomFlag against 0 and 1. The wheel and click handlers read them under
		/// lockChart to decide whether scrolling is possible.
		/// </summary>
		public static byte xZoomFlag; //Флаг которые 1 только при увеличении масштаба по оси X
		public static byte yZoomFlag; //Флаг которые 1 только при увеличении масштаба по оси Y
		/// <summary>
		/// DrawArchive sets this to 1 only after it has posted a bitmap to the form; its early
		/// returns leave the value as it was.
		/// </summary>
		public static byte chartIsDraw; //Флаг который 1 если был вызван метод DrawArchive
		/// <summary>
		/// Guards chartBitmap, the layout rectangles and the zoom flags. DrawArchive holds it for
		/// its whole run.
		/// </summary>
		public static Object lockChart = new Object(); //Объект-блокировка доступа к битмапу
		
		/// <summary>
		/// One event per cursor, used as a non-blocking boolean through WaitOne(TimeSpan.Zero).
		/// MouseDown sets entry i when the click lands within 5 px of cursor i, MouseMove drags
		/// whichever entry is set, and MouseUp resets both and starts the cursor refresh thread.
		/// </summary>
		private static ManualResetEvent[] archiveCursorMouseMove = new ManualResetEvent[]{new ManualResetEvent(false), new ManualResetEvent(false)};
		/// <summary>
		/// Set when a click lands on the horizontal or vertical scroll bar. While either one is
		/// set, MouseMove returns at once so a thumb click does not also drag a cursor or a zoom
		/// frame; MouseUp resets both.
		/// </summary>
		private static ManualResetEvent thumbTrackerXMouseMove = new ManualResetEvent(false);
		private static ManualResetEvent thumbTrackerYMouseMove = new ManualResetEvent(false);

		public struct ArchiveColorStruct {
			public Color AxisColor;
			public Color GridColor;
			public Color ForeColor;
			public Color ArchiveBackgroundColor;
			public Color RectangleZoomColor;
			public Color[] FlagColor;
		}

		/// <summary>
		/// All inputs for one DrawArchive call. viewYMin and viewYMax are fractions in [0, 1] of
		/// the channel range, and DrawArchive rejects anything outside that range. channelNumber
		/// maps a series index to a channel number, and channelEnabled and setpointEnabled are
		/// indexed by that channel number. cursorDateTimePosition needs two entries when
		/// archiveMode is 1.
		/// </summary>
		public struct DrawArchiveStruct {
			//Минимальные и максимальные значения приведённые от [0 1], по которым определяется масштаб
			public float viewYMin, viewYMax;
			//Временной интервал за который поступают данные в архиве
			public DateTime xMin, xMax;
			//Минимальные и максимальные значения времени, по которым определяется масштаб
			public DateTime viewXMin, viewXMax;
			//Ссылка на бокс для рисования по которому определяются размеры графика
			public PictureBox pictureBox;
			//Массивы включенных каналов, номеров каналов, включённых уставок
			public Byte[] channelEnabled, channelNumber;
			/// <summary>
			/// First index is the channel number, second is the setpoint type 0 to 3. Only a value
			/// of 1 makes that setpoint band visible.
			/// </summary>
			public Byte[][] setpointEnabled;
			//Номер активного канала
			public Byte activeChannelIndex;
			//Номер выделенного флага формы, если -1, то не выделяется
			public Int32 activeFlagIndex;
			//Текущий режим работы архива
			public Byte archiveMode;
			//Координаты курсоров
			public DateTime[] cursorDateTimePosition;
			//Заголовок оси Y
			public String yTitle;
			/// <summary>
			/// Map the normalised scale back to real units for the Y labels: label = fraction *
			/// (axisMaxValue - axisMinValue) + axisMinValue. For example, with 0 and 200, a
			/// fraction of 0.5 is printed as 100.000.
			/// </summary>
			public Single axisMaxValue, axisMinValue;
		}

		/// <summary>
		/// One sample of a channel trace. Value is on the same normalised scale as
		/// viewYMin/viewYMax, not in channel units.
		/// </summary>
		public struct ValuePointStruct {
			public DateTime DateTime;
			public Single Value;
			/// <summary>
			/// Non-zero marks a missing sample. Any segment that touches such a point is skipped,
			/// which leaves a gap in the trace.
			/// </summary>
			public Byte EmptyFlag;
		}

		public struct SetpointPointStruct {
			public DateTime DateTime;
			/// <summary>
			/// Bit mask of setpoint states: bit n is setpoint n. For example, 0b0101 means
			/// setpoints 0 and 2 are active.
			/// </summary>
			public Byte Setpoint;
			public Byte EmptyFlag;
		}

		public struct FlagStruct {
			public DateTime DateTime;
			/// <summary>
			/// Selects the flag colour as flagColor[Code - 1]; codes outside 1 to 4 are not drawn.
			/// </summary>
			public Byte Code;
		}

		/// <summary>
		/// Функции для вычисления абсциссы и ординаты точки
		/// </summary>
		/// <param name="X">Координата X точки</param>
		/// <param name="chartAreaRectangle">Область графика</param>
		/// <param name="viewXMin">Минимальное значение аргумента</param>
		/// <param name="viewXMax">Максимальное значения аргумента</param>
		/// <param name="value">Вычисленная дата/время</param>
		/// <returns>0 - Успешное выполнение функции, 1 - точка лежит за пределами области графика</returns>
		private static Byte AxisXValue(Int32 X, Rectangle chartAreaRectangle, DateTime viewXMin, DateTime viewXMax,
			out DateTime value) {

			// The out parameter must be assigned even on the failure path. Callers have to test
			// the return value, because DateTime.Now is not a chart position.
			value = DateTime.Now;
			// The bounds are inclusive: X equal to the right edge of the area maps exactly to
			// viewXMax.
			if (X < chartAreaRectangle.X || X > chartAreaRectangle.X + chartAreaRectangle.Width) return 1;

			// The pixel offset's fraction of the width, times the view span, is truncated to whole
			// seconds. For example, with area X = 100 and Width = 875, X = 537 gives 437/875 ≈
			// 0.499; over a 3600 s view that is 1797 s after viewXMin.
			Int64 t = (Int64)(((Double)(X - chartAreaRectangle.X) / (Double)chartAreaRectangle.Width) *
				(viewXMax - viewXMin).TotalSeconds);
			value = viewXMin.AddSeconds(t);
			return 0;
		}

		/// <summary>
		/// Y grows downward, so the top of the area maps to viewYMax and the bottom of the value
		/// plot maps to viewYMin. With area Y = 15 and Height = 420, the plot height is 355: Y = 86
		/// gives viewYMax - 0.2 * range, and Y = 370 gives viewYMin. Points in the setpoint strip
		/// below the plot return 1.
		/// </summary>
		private static Byte AxisYValue(Int32 Y, Rectangle chartAreaRectangle, Single viewYMin, Single viewYMax,
			out Single value) {

			// Assigned first because the out parameter must be set before the early return.
			value = 0;
			if (Y < chartAreaRectangle.Y || Y > chartAreaRectangle.Y + chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING) return 1;

			value = (Single)(viewYMax - ((Single)(Y - chartAreaRectangle.Y) / (Single)(chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING)) * (viewYMax - viewYMin));
			return 0;
		}

		/// <summary>
		/// Рисование на кэширующем битмапе
		/// </summary>
		/// <param name="dStruct">Структура, хранящая параметры которые необходимо нарисовать</param>
		public static Byte DrawArchive(ref List<ValuePointStruct>[] valuePointSeries,
			ref List<SetpointPointStruct>[] setpointPointSeries, ref List<FlagStruct> flagSeries, DrawArchiveStruct dStruct) {

			// The whole redraw runs under lockChart, so DrawCursor and the mouse handlers, which
			// lock it too, see either the old bitmap and layout or the new ones. The method
			// returns 0 after posting a bitmap. It returns 1 when the requested view lies outside
			// the archive range or the [0, 1] scale, when a bitmap cannot be allocated, or when a
			// search-result lookup throws.
			lock (lockChart) {
				Graphics g;
				Font f;
				SolidBrush backgroundBrush, chartAreaBackgroundBrush, gridBrush,
					axisBrush, foreColorBrush;
				SolidBrush[] flagBrush;
				SolidBrush[] setpointBrush;
				SolidBrush[] channelBrush;
				Pen[] flagPen;
				Pen[] setpointPen;
				Pen[] channelPen;
				Pen whitePen, gridPen, axisPen, backgroundPen, scrollBarContourPen, scrollBarThumbPen;
				Brush scrollBarContourBrush, scrollBarThumbBrush;

				Main.ApplicationSettingStruct applicationSettingStruct;
				// The settings struct is copied under its own lock, and only its ChannelColor
				// entries are used below. Main.lockApplicationSetting is released before drawing
				// starts, so it is never held together with the long drawing work.
				lock (Main.lockApplicationSetting) applicationSettingStruct = Main.applicationSettingStruct;

				// Example layout: a 1000×500 picture box gives chartAreaRectangle = (100, 15, 875,
				// 420), so the value plot is 355 px high and the setpoint strip fills the
				// remaining 65 px of the area.
				chartRectangle = new Rectangle(0, 0, dStruct.pictureBox.Width, dStruct.pictureBox.Height);
				chartAreaRectangle = new Rectangle(CHARTAREA_LEFT_PADDING, CHARTAREA_TOP_PADDING, chartRectangle.Width - CHARTAREA_LEFT_PADDING - CHARTAREA_RIGHT_PADDING,
					chartRectangle.Height - CHARTAREA_TOP_PADDING - CHARTAREA_BOTTOM_PADDING);

				// All pixel mapping below uses OLE Automation dates, which are days held as
				// doubles, so a time difference divided by the view span gives a plain fraction of
				// the width.
				Double xMax, xMin, viewXMax, viewXMin;
				xMax = dStruct.xMax.ToOADate();
				xMin = dStruct.xMin.ToOADate();
				viewXMax = dStruct.viewXMax.ToOADate();
				viewXMin = dStruct.viewXMin.ToOADate();
				// Returns before the bitmap is touched, but chartRectangle and chartAreaRectangle
				// have already been updated to the new box size while chartBitmap still holds the
				// previous drawing.
				if (viewXMin < xMin || viewXMax > xMax) return 1;
				// xZoomFlag is 0 only when the view covers exactly the full archive range; any
				// narrower view turns on the horizontal scroll bar.
				if (xMin == viewXMin && xMax == viewXMax) xZoomFlag = 0;
				else xZoomFlag = 1;

				// The Y view must stay inside the normalised [0, 1] range. It counts as unzoomed
				// only when it is exactly 0 to 1.
				if (dStruct.viewYMin < 0 || dStruct.viewYMax > 1) return 1;
				if (dStruct.viewYMin == 0 && dStruct.viewYMax == 1) yZoomFlag = 0;
				else yZoomFlag = 1;

				try {
					// The old bitmap is disposed before a new one sized to the picture box is
					// created. Clones already posted to the form are separate Bitmap objects and
					// are unaffected.
					if (chartBitmap != null) chartBitmap.Dispose();
					chartBitmap = new Bitmap(chartRectangle.Width, chartRectangle.Height);
					g = Graphics.FromImage(chartBitmap);
				} 
				catch (OutOfMemoryException) {
					Interface.MessageBoxFunc(Form1.SelfRef, "Операция не может быть выполнена, недостаточно ресурсов", "Внимание");
					return 1;
				}
				catch {
					Interface.MessageBoxFunc(Form1.SelfRef, "Операция не может быть выполнена, неизвестная ошибка", "Внимание");
					return 1;
				}

				// Four brushes and pens for the flag codes, four for the setpoint types and 24 for
				// the channel colours, all created for this call and disposed at the end of the
				// method.
				SolidBrush whiteBrush = new SolidBrush(Color.White);
				flagBrush = new SolidBrush[4];
				flagPen = new Pen[4];
				setpointBrush = new SolidBrush[4];
				setpointPen = new Pen[4];
				channelBrush = new SolidBrush[24];
				channelPen = new Pen[24];
				for (Byte i = 0; i < 4; i++) {
					flagBrush[i] = new SolidBrush(flagColor[i]);
					flagPen[i] = new Pen(flagBrush[i], 1);
					setpointBrush[i] = new SolidBrush(setpointColor[i]);
					setpointPen[i] = new Pen(setpointBrush[i], 1);
				}
				for (Byte i = 0; i < 24; i++) {
					// applicationSettingStruct.ChannelColor must hold at least 24 colours.
					// channelPen is later indexed by channel number, so channel numbers must stay
					// below 24.
					channelBrush[i] = new SolidBrush(applicationSettingStruct.ChannelColor[i]);
					channelPen[i] = new Pen(channelBrush[i], 1);
				}
				whitePen = new Pen(whiteBrush, 1);
				gridPen = new Pen(gridColor, 1);
				axisPen = new Pen(axisColor, 1);
				backgroundPen = new Pen(chartAreaBackgroundColor, 1);
				scrollBarContourBrush = new SolidBrush(scrollBarContour);
				scrollBarThumbBrush = new SolidBrush(scrollBarThumb);
				scrollBarContourPen = new Pen(scrollBarContourBrush, 1);
				scrollBarThumbPen = new Pen(scrollBarThumbBrush, 1);
				f = new Font(SystemFonts.DefaultFont, FontStyle.Regular);
				backgroundBrush = new SolidBrush(backgroundColor);
				chartAreaBackgroundBrush = new SolidBrush(chartAreaBackgroundColor);
				gridBrush = new SolidBrush(gridColor);
				axisBrush = new SolidBrush(axisColor);
				foreColorBrush = new SolidBrush(foreColor);
				

				//Закрашивание квадрата графика цветом фона
				g.FillRectangle(backgroundBrush, chartRectangle);
				//Закрашивание области графика
				g.FillRectangle(chartAreaBackgroundBrush, chartAreaRectangle);

				//Рисование координатной сетки
				Point[] axisPoints = new Point[]{new Point(), new Point(), new Point(), new Point()}; Single gridStepX, gridStepY;
				// Ten grid cells per axis. Using the 875×420 example, gridStepX is 87.5 px and
				// gridStepY is (420 - 65) / 10 = 35.5 px.
				gridStepX = chartAreaRectangle.Width / (Single)10;
				gridStepY = (chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING) / (Single)10;
				// Major horizontal lines start 5 px left of the area and vertical ones run 5 px
				// below its bottom, which turns their ends into tick marks. The vertical lines
				// cross the setpoint strip as well as the value plot.
				axisPoints[0].X = chartAreaRectangle.X - 5;
				axisPoints[1].X = chartAreaRectangle.X + chartAreaRectangle.Width;
				axisPoints[2].Y = chartAreaRectangle.Y;
				axisPoints[3].Y = chartAreaRectangle.Y + chartAreaRectangle.Height + 5;
				// i runs from 1 to 10, so the lines at the bottom of the plot and at the left edge
				// are not drawn here; they come later as axes.
				for (Int32 i = 1; i <= 10; i++) {
					axisPoints[1].Y = axisPoints[0].Y = (Int32)(chartAreaRectangle.Y + (chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING) - gridStepY * i);
					g.DrawLine(gridPen, axisPoints[0], axisPoints[1]);
					axisPoints[3].X = axisPoints[2].X = (Int32)(chartAreaRectangle.X + gridStepX * i);
					g.DrawLine(gridPen, axisPoints[2], axisPoints[3]);
				}
				// Minor lines at about one third and two thirds of each cell (factors 0.33 and
				// 0.66), drawn with backgroundPen in the plot fill colour. They run from the area
				// edge rather than from 5 px outside it.
				axisPoints[0].X = chartAreaRectangle.X;
				axisPoints[1].X = chartAreaRectangle.X + chartAreaRectangle.Width;
				axisPoints[2].Y = chartAreaRectangle.Y;
				axisPoints[3].Y = chartAreaRectangle.Y + chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING;
				for (Int32 i = 0; i < 10; i++) {
					for (Int32 j = 1; j < 3; j++) {
						axisPoints[1].Y = axisPoints[0].Y = (Int32)(chartAreaRectangle.Y + (chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING) -
							gridStepY * (i + 0.33 * j));
						g.DrawLine(backgroundPen, axisPoints[0], axisPoints[1]);
						axisPoints[3].X = axisPoints[2].X = (Int32)(chartAreaRectangle.X + gridStepX * (i + 0.33 * j));
						g.DrawLine(backgroundPen, axisPoints[2], axisPoints[3]);
					}
				}

				//Рисование разделения по уставкам
				axisPoints[0].X = chartAreaRectangle.X - 5;
				// Four baselines, one per setpoint type, 15 px apart and counted up from the
				// bottom of the chart area: 435, 420, 405 and 390 in the example layout. Each
				// extends 5 px left as a tick.
				axisPoints[1].X = chartAreaRectangle.X + chartAreaRectangle.Width;
				for (Int32 i = 0; i < 4; i++) {
					axisPoints[1].Y = axisPoints[0].Y = chartAreaRectangle.Y + chartAreaRectangle.Height -
						CHARTAREA_TOP_PADDING * i;
					g.DrawLine(gridPen, axisPoints[0], axisPoints[1]);
				}

				//Рисование разделения в каждом канале по уставкам
				axisPoints[0].X = chartAreaRectangle.X;
				axisPoints[1].X = chartAreaRectangle.X + chartAreaRectangle.Width;
				// Cuts at 3, 6, 9 and 12 px above each of five baselines, drawn in the plot fill
				// colour, which breaks the vertical grid lines inside every setpoint row.
				for (Int32 i = 0; i < 5; i++) {
					for (Int32 j = 1; j < 5; j++) {
						axisPoints[1].Y = axisPoints[0].Y = chartAreaRectangle.Y + chartAreaRectangle.Height -
							CHARTAREA_TOP_PADDING * i - 3 * j;
						g.DrawLine(backgroundPen, axisPoints[0], axisPoints[1]);
					}
				}

				//Рисование цифромерных рисок по горизонтальной оси
				axisPoints[2].Y = chartAreaRectangle.Y + chartAreaRectangle.Height - 60;
				// A hundred tick positions across the width (ten per grid cell), drawn from Height
				// - 60 to Height, so they fall inside the setpoint strip only.
				axisPoints[3].Y = chartAreaRectangle.Y + chartAreaRectangle.Height;
				for (Int32 i = 0; i < 10; i++) {
					for (Int32 j = 1; j < 10; j++) {
						axisPoints[3].X = axisPoints[2].X = (Int32)(chartAreaRectangle.X + gridStepX * i + gridStepX / 10 * j);
						g.DrawLine(backgroundPen, axisPoints[2], axisPoints[3]);
					}
				}

				//Рисование координатных осей
				g.DrawLine(axisPen, chartAreaRectangle.X - 5, chartAreaRectangle.Y + chartAreaRectangle.Height -
					CHARTAREA_BOTTOM_PADDING, chartAreaRectangle.X + chartAreaRectangle.Width, chartAreaRectangle.Y + chartAreaRectangle.Height -
					CHARTAREA_BOTTOM_PADDING);
				// The line at Height - 60 and the one at Height frame the 60 px setpoint strip,
				// which holds four 15 px rows. The value axis drawn just before sits 5 px higher
				// at Height - 65, and the left axis line runs 5 px below the area.
				g.DrawLine(axisPen, chartAreaRectangle.X + 0, chartAreaRectangle.Y + chartAreaRectangle.Height - 60,
					chartAreaRectangle.X + chartAreaRectangle.Width, chartAreaRectangle.Y + chartAreaRectangle.Height - 60);
				g.DrawLine(axisPen, chartAreaRectangle.X + 0, chartAreaRectangle.Y + chartAreaRectangle.Height,
					chartAreaRectangle.X + chartAreaRectangle.Width, chartAreaRectangle.Y + chartAreaRectangle.Height);
				g.DrawLine(axisPen, chartAreaRectangle.X + 0, chartAreaRectangle.Y, chartAreaRectangle.X + 0, chartAreaRectangle.Y + chartAreaRectangle.Height + 5);

				//Рисование заголовков осей	
				g.DrawString("Дата/Время", f, foreColorBrush, chartAreaRectangle.X + chartAreaRectangle.Width / 2 - 30,
					chartAreaRectangle.Y + chartAreaRectangle.Height + 50);
				// The Y title is drawn into its own bitmap sized by MeasureString, rotated 270° so
				// it reads bottom to top, and then placed 90 px left of the area, centred on the
				// value plot height.
				SizeF axisStringSize = g.MeasureString(dStruct.yTitle, f);
				Bitmap yTitleBitmap = new Bitmap((Int32)axisStringSize.Width, (Int32)axisStringSize.Height);
				Graphics yTitleGraphics = Graphics.FromImage(yTitleBitmap);
				yTitleGraphics.DrawString(dStruct.yTitle, f, foreColorBrush, 0, 0);
				yTitleGraphics.Save();
				yTitleBitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
				g.DrawImage(yTitleBitmap, chartAreaRectangle.X - 90, chartAreaRectangle.Y + (chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING) / 2 - yTitleBitmap.Height / 2,
					yTitleBitmap.Width, yTitleBitmap.Height);
				yTitleGraphics.Dispose(); yTitleBitmap.Dispose();

				//Рисование цифровых подписей осей
				Double timeRange, valueRange;
				// Eleven labels per axis, one at each major grid line. The date label is viewXMin
				// + span * i / 10, printed on two lines and centred on the line. The value label
				// is (viewYMin + range * i / 10) * (axisMaxValue - axisMinValue) + axisMinValue,
				// with three decimals. For example, with a view of 0.2 to 0.6 and an axis of 0 to
				// 100, i = 5 gives 0.4, printed as 40.000.
				timeRange = (dStruct.viewXMax - dStruct.viewXMin).TotalSeconds; valueRange = dStruct.viewYMax - dStruct.viewYMin;
				for (Int32 i = 0; i <= 10; i++) {
					DateTime dt = dStruct.viewXMin.AddSeconds(timeRange / 10 * i);
					Double value = (dStruct.viewYMin + valueRange / 10 * i) * (dStruct.axisMaxValue - dStruct.axisMinValue) + dStruct.axisMinValue;
					Int32 stringValueWidth = (Int32)g.MeasureString(value.ToString("F3", CultureInfo.InvariantCulture), f).Width;
					Int32 stringDateWidth = (Int32)g.MeasureString(dt.ToString("dd.MM.yy\nHH:mm:ss", CultureInfo.InvariantCulture), f).Width;
					g.DrawString(dt.ToString("dd.MM.yy\nHH:mm:ss", CultureInfo.InvariantCulture), f, foreColorBrush, chartAreaRectangle.X - stringDateWidth / 2 +
						gridStepX * i, chartAreaRectangle.Y + chartAreaRectangle.Height + 13);
					// The value text is right-aligned 5 px left of the axis. The -72 offset puts
					// the text a few pixels above the grid line, because the plot bottom is at
					// Height - 65.
					g.DrawString(value.ToString("F3", CultureInfo.InvariantCulture), f, foreColorBrush, chartAreaRectangle.X -
						stringValueWidth - 5, chartAreaRectangle.Y + chartAreaRectangle.Height - gridStepY * i - 72);
				}

				//Рисование подписей уставок
				for (Int32 i = 0; i < 4; i++)
					g.DrawString("Уставка #" + (i + 1).ToString(CultureInfo.InvariantCulture), f, foreColorBrush, chartAreaRectangle.X - 67,
						chartAreaRectangle.Y + chartAreaRectangle.Height - CHARTAREA_TOP_PADDING * i - 7);

				// The horizontal bar occupies the top padding, from chartAreaRectangle.Y - 11 with
				// a height of 10. The thumb's width and start are the view's share and offset
				// within the archive. For example, a 10 h archive with a 2 h view starting 3 h in
				// gives a 175 px thumb starting 262 px into an 875 px bar; Math.Ceiling keeps a
				// short span from rounding its width down to zero.
				if (xZoomFlag == 1) {
					//Рисуем горизонтальный скроллинг
					hscrollRectangle = new Rectangle(chartAreaRectangle.X, chartAreaRectangle.Y - CHARTAREA_TOP_PADDING + 4, chartAreaRectangle.Width, CHARTAREA_TOP_PADDING - 5);
					g.FillRectangle(backgroundBrush, hscrollRectangle);
					g.DrawRectangle(scrollBarContourPen, hscrollRectangle);
					Double thumbWidth = chartAreaRectangle.Width * (viewXMax - viewXMin) / (xMax - xMin);
					Double thumbBegin = chartAreaRectangle.X + chartAreaRectangle.Width * (viewXMin - xMin) / (xMax - xMin);
					hthumbRectangle = new Rectangle((Int32)thumbBegin, hscrollRectangle.Y, (Int32)Math.Ceiling(thumbWidth), hscrollRectangle.Height);
					g.FillRectangle(scrollBarThumbBrush, hthumbRectangle);
					g.DrawRectangle(scrollBarContourPen, hthumbRectangle);
				}
				// The vertical bar sits 1 px right of the area and is 10 px wide. Y is inverted,
				// so the thumb top is (1 - viewYMax) of the plot height. For a view of 0.25 to
				// 0.75 over 355 px, the thumb starts 88 px down and is 178 px high.
				if (yZoomFlag == 1) {
					//Рисуем вертикальный скроллинг
					vscrollRectangle = new Rectangle(chartAreaRectangle.X + chartAreaRectangle.Width + 1, chartAreaRectangle.Y, 10, chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING);
					g.FillRectangle(backgroundBrush, vscrollRectangle);
					g.DrawRectangle(scrollBarContourPen, vscrollRectangle);
					Double thumbHeight = (chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING) * (dStruct.viewYMax - dStruct.viewYMin);
					Double thumbBegin = chartAreaRectangle.Y + (chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING) * (1 - dStruct.viewYMax);
					vthumbRectangle = new Rectangle(vscrollRectangle.X, (Int32)thumbBegin, vscrollRectangle.Width, (Int32)Math.Ceiling(thumbHeight));
					g.FillRectangle(scrollBarThumbBrush, vthumbRectangle);
					g.DrawRectangle(scrollBarContourPen, vthumbRectangle);
				}

				//Рисование каналов
				Point valuePoint1 = new Point();
				Point valuePoint2 = new Point();
				// Series are drawn in index order, except that the active channel is swapped to
				// the end so it is painted last, on top of the others. With five series and active
				// index 1, the order becomes 0, 4, 2, 3, 1. If the active channel is already last,
				// nothing moves.
				Int32[] drawChannelsQueue = new Int32[valuePointSeries.Length];
				for (Int32 i = 0; i < valuePointSeries.Length; i++) drawChannelsQueue[i] = i;
				for (Int32 i = 0; i < drawChannelsQueue.Length; i++) {
					if (drawChannelsQueue[i] == dStruct.activeChannelIndex && i != drawChannelsQueue.Length - 1) {
						drawChannelsQueue[i] = drawChannelsQueue[drawChannelsQueue.Length - 1];
						drawChannelsQueue[drawChannelsQueue.Length - 1] = dStruct.activeChannelIndex;
						break;
					}
				}

				// Reset for every segment; it tells the draw call below whether one of the
				// clipping cases produced endpoints.
				Byte f_LineWasDrawn = 0;
				for (Int32 i = 0; i < drawChannelsQueue.Length; i++) {
					// Null series and channels whose channelEnabled entry, found through
					// channelNumber, is not 1 are skipped entirely.
					if (valuePointSeries[drawChannelsQueue[i]] == null) continue;
					if (dStruct.channelEnabled[dStruct.channelNumber[drawChannelsQueue[i]]] != 1) continue;
					Int32 j = 0;
					
					// Each pass handles the segment from point j to point j + 1, so a series with
					// fewer than two points draws nothing.
					for (; j < valuePointSeries[drawChannelsQueue[i]].Count - 1; j++) {
						if (valuePointSeries[drawChannelsQueue[i]][j].EmptyFlag != 0) continue;
						if (valuePointSeries[drawChannelsQueue[i]][j + 1].EmptyFlag != 0) continue;
						f_LineWasDrawn = 0;
						// Clipping against the Y view only, by cases: both ends inside; leaving
						// through the top; leaving through the bottom; entering from the top;
						// entering from the bottom; crossing bottom to top; crossing top to
						// bottom. When both ends are beyond the same edge, no case matches and
						// nothing is drawn. X is not clipped, so points outside the time view map
						// outside the area.
						if (valuePointSeries[drawChannelsQueue[i]][j].Value >= dStruct.viewYMin &&
							valuePointSeries[drawChannelsQueue[i]][j].Value <= dStruct.viewYMax &&
							valuePointSeries[drawChannelsQueue[i]][j + 1].Value >= dStruct.viewYMin &&
							valuePointSeries[drawChannelsQueue[i]][j + 1].Value <= dStruct.viewYMax) {

							// Mapping used throughout: x = X + Width * (t - viewXMin) / (viewXMax
							// - viewXMin) and y = Y + plotHeight * (viewYMax - v) / (viewYMax -
							// viewYMin). So v = viewYMax lands on the top edge and v = viewYMin on
							// the value axis.
							valuePoint1.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width *
								(valuePointSeries[drawChannelsQueue[i]][j].DateTime.ToOADate() - viewXMin) / (viewXMax - viewXMin));
							valuePoint1.Y = (Int32)(chartAreaRectangle.Y + (chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING) *
								(dStruct.viewYMax - valuePointSeries[drawChannelsQueue[i]][j].Value) / (dStruct.viewYMax - dStruct.viewYMin));
							valuePoint2.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width *
								(valuePointSeries[drawChannelsQueue[i]][j + 1].DateTime.ToOADate() - viewXMin) / (viewXMax - viewXMin));
							valuePoint2.Y = (Int32)(chartAreaRectangle.Y + (chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING) *
								(dStruct.viewYMax - valuePointSeries[drawChannelsQueue[i]][j + 1].Value) / (dStruct.viewYMax - dStruct.viewYMin));
							f_LineWasDrawn = 1;
						} else if (valuePointSeries[drawChannelsQueue[i]][j].Value >= dStruct.viewYMin &&
							valuePointSeries[drawChannelsQueue[i]][j].Value <= dStruct.viewYMax &&
							valuePointSeries[drawChannelsQueue[i]][j + 1].Value > dStruct.viewYMax) {

							valuePoint1.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width *
								(valuePointSeries[drawChannelsQueue[i]][j].DateTime.ToOADate() - viewXMin) / (viewXMax - viewXMin));
							valuePoint1.Y = (Int32)(chartAreaRectangle.Y + (chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING) *
								(dStruct.viewYMax - valuePointSeries[drawChannelsQueue[i]][j].Value) / (dStruct.viewYMax - dStruct.viewYMin));
							// The crossing time is found by linear interpolation, measured back
							// from the second point by the share of the rise that lies above
							// viewYMax. For example, 0.5 rising to 1.0 over 10 min with viewYMax
							// 0.8 crosses 10 * 0.2 / 0.5 = 4 min before the second point. The
							// OA-day units cancel out in the ratio.
							Double lastTime = valuePointSeries[drawChannelsQueue[i]][j + 1].DateTime.ToOADate() -
								valuePointSeries[drawChannelsQueue[i]][j].DateTime.ToOADate();
							Double relativeDateTime = lastTime * (valuePointSeries[drawChannelsQueue[i]][j + 1].Value - dStruct.viewYMax) /
								(valuePointSeries[drawChannelsQueue[i]][j + 1].Value - valuePointSeries[drawChannelsQueue[i]][j].Value);
							valuePoint2.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width * (valuePointSeries[drawChannelsQueue[i]][j + 1].DateTime.ToOADate() -
								relativeDateTime - viewXMin) / (viewXMax - viewXMin));
							valuePoint2.Y = chartAreaRectangle.Y;
							f_LineWasDrawn = 1;
						} else if (valuePointSeries[drawChannelsQueue[i]][j].Value >= dStruct.viewYMin &&
							valuePointSeries[drawChannelsQueue[i]][j].Value <= dStruct.viewYMax &&
							valuePointSeries[drawChannelsQueue[i]][j + 1].Value < dStruct.viewYMin) {

							valuePoint1.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width *
								(valuePointSeries[drawChannelsQueue[i]][j].DateTime.ToOADate() - viewXMin) / (viewXMax - viewXMin));
							valuePoint1.Y = (Int32)(chartAreaRectangle.Y + (chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING) *
								(dStruct.viewYMax - valuePointSeries[drawChannelsQueue[i]][j].Value) / (dStruct.viewYMax - dStruct.viewYMin));
							// Same interpolation at the lower edge: the time before the second
							// point is the share of the fall that lies below viewYMin, and the
							// clipped end is pinned to the value axis.
							Double lastTime = valuePointSeries[drawChannelsQueue[i]][j + 1].DateTime.ToOADate() -
								valuePointSeries[drawChannelsQueue[i]][j].DateTime.ToOADate();
							Double relativeDateTime = lastTime * (dStruct.viewYMin - valuePointSeries[drawChannelsQueue[i]][j + 1].Value) /
								(valuePointSeries[drawChannelsQueue[i]][j].Value - valuePointSeries[drawChannelsQueue[i]][j + 1].Value);
							valuePoint2.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width * (valuePointSeries[drawChannelsQueue[i]][j + 1].DateTime.ToOADate() -
								relativeDateTime - viewXMin) / (viewXMax - viewXMin));
							valuePoint2.Y = chartAreaRectangle.Y + chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING;
							f_LineWasDrawn = 1;
						} else if (valuePointSeries[drawChannelsQueue[i]][j].Value > dStruct.viewYMax &&
							valuePointSeries[drawChannelsQueue[i]][j + 1].Value >= dStruct.viewYMin &&
							valuePointSeries[drawChannelsQueue[i]][j + 1].Value <= dStruct.viewYMax) {

							// Entering from above: the crossing is measured forward from the first
							// point, by the share of the fall that lies above viewYMax, and that
							// end is pinned to the top edge.
							Double lastTime = valuePointSeries[drawChannelsQueue[i]][j + 1].DateTime.ToOADate() -
								valuePointSeries[drawChannelsQueue[i]][j].DateTime.ToOADate();
							Double relativeDateTime = lastTime * (valuePointSeries[drawChannelsQueue[i]][j].Value - dStruct.viewYMax) /
								(valuePointSeries[drawChannelsQueue[i]][j].Value - valuePointSeries[drawChannelsQueue[i]][j + 1].Value);
							valuePoint1.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width * (valuePointSeries[drawChannelsQueue[i]][j].DateTime.ToOADate() +
								relativeDateTime - viewXMin) / (viewXMax - viewXMin));
							valuePoint1.Y = chartAreaRectangle.Y;
							valuePoint2.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width *
								(valuePointSeries[drawChannelsQueue[i]][j + 1].DateTime.ToOADate() - viewXMin) / (viewXMax - viewXMin));
							valuePoint2.Y = (Int32)(chartAreaRectangle.Y + (chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING) *
								(dStruct.viewYMax - valuePointSeries[drawChannelsQueue[i]][j + 1].Value) / (dStruct.viewYMax - dStruct.viewYMin));
							f_LineWasDrawn = 1;
						} else if (valuePointSeries[drawChannelsQueue[i]][j].Value < dStruct.viewYMin &&
							valuePointSeries[drawChannelsQueue[i]][j + 1].Value >= dStruct.viewYMin &&
							valuePointSeries[drawChannelsQueue[i]][j + 1].Value <= dStruct.viewYMax) {

							// Entering from below: the crossing is measured forward from the first
							// point, by the share of the rise that lies below viewYMin, and that
							// end is pinned to the value axis.
							Double lastTime = valuePointSeries[drawChannelsQueue[i]][j + 1].DateTime.ToOADate() -
								valuePointSeries[drawChannelsQueue[i]][j].DateTime.ToOADate();
							Double relativeDateTime = lastTime * (dStruct.viewYMin - valuePointSeries[drawChannelsQueue[i]][j].Value) /
								(valuePointSeries[drawChannelsQueue[i]][j + 1].Value - valuePointSeries[drawChannelsQueue[i]][j].Value);
							valuePoint1.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width * (valuePointSeries[drawChannelsQueue[i]][j].DateTime.ToOADate() +
								relativeDateTime - viewXMin) / (viewXMax - viewXMin));
							valuePoint1.Y = chartAreaRectangle.Y + (chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING);
							valuePoint2.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width *
								(valuePointSeries[drawChannelsQueue[i]][j + 1].DateTime.ToOADate() - viewXMin) / (viewXMax - viewXMin));
							valuePoint2.Y = (Int32)(chartAreaRectangle.Y + (chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING) *
								(dStruct.viewYMax - valuePointSeries[drawChannelsQueue[i]][j + 1].Value) / (dStruct.viewYMax - dStruct.viewYMin));
							f_LineWasDrawn = 1;
						} else if (valuePointSeries[drawChannelsQueue[i]][j].Value < dStruct.viewYMin &&
							valuePointSeries[drawChannelsQueue[i]][j + 1].Value > dStruct.viewYMax) {

							// Two crossings: the first at viewYMin, measured from the first point,
							// and the second at viewYMax, measured back from the second point. For
							// example, 0 rising to 1 over 10 min with a view of 0.2 to 0.6 is
							// drawn from minute 2 on the axis to minute 6 on the top edge.
							Double lastTime = valuePointSeries[drawChannelsQueue[i]][j + 1].DateTime.ToOADate() -
								valuePointSeries[drawChannelsQueue[i]][j].DateTime.ToOADate();
							Double relativeDateTime = lastTime * (dStruct.viewYMin - valuePointSeries[drawChannelsQueue[i]][j].Value) /
								(valuePointSeries[drawChannelsQueue[i]][j + 1].Value - valuePointSeries[drawChannelsQueue[i]][j].Value);
							valuePoint1.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width * (valuePointSeries[drawChannelsQueue[i]][j].DateTime.ToOADate() +
								relativeDateTime - viewXMin) / (viewXMax - viewXMin));
							valuePoint1.Y = chartAreaRectangle.Y + chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING;
							lastTime = valuePointSeries[drawChannelsQueue[i]][j + 1].DateTime.ToOADate() -
								valuePointSeries[drawChannelsQueue[i]][j].DateTime.ToOADate();
							relativeDateTime = lastTime * (valuePointSeries[drawChannelsQueue[i]][j + 1].Value - dStruct.viewYMax) /
								(valuePointSeries[drawChannelsQueue[i]][j + 1].Value - valuePointSeries[drawChannelsQueue[i]][j].Value);
							valuePoint2.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width *
								(valuePointSeries[drawChannelsQueue[i]][j + 1].DateTime.ToOADate() - relativeDateTime - viewXMin) / (viewXMax - viewXMin));
							valuePoint2.Y = chartAreaRectangle.Y;
							f_LineWasDrawn = 1;
						} else if (valuePointSeries[drawChannelsQueue[i]][j].Value > dStruct.viewYMax &&
							valuePointSeries[drawChannelsQueue[i]][j + 1].Value < dStruct.viewYMin) {

							// Mirror of the previous case: the segment enters through the top edge
							// and leaves through the value axis, with each crossing interpolated
							// from its nearer endpoint.
							Double lastTime = valuePointSeries[drawChannelsQueue[i]][j + 1].DateTime.ToOADate() -
								valuePointSeries[drawChannelsQueue[i]][j].DateTime.ToOADate();
							Double relativeDateTime = lastTime * (valuePointSeries[drawChannelsQueue[i]][j].Value - dStruct.viewYMax) /
								(valuePointSeries[drawChannelsQueue[i]][j].Value - valuePointSeries[drawChannelsQueue[i]][j + 1].Value);
							valuePoint1.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width * (valuePointSeries[drawChannelsQueue[i]][j].DateTime.ToOADate() +
								relativeDateTime - viewXMin) / (viewXMax - viewXMin));
							valuePoint1.Y = chartAreaRectangle.Y;
							lastTime = valuePointSeries[drawChannelsQueue[i]][j + 1].DateTime.ToOADate() -
								valuePointSeries[drawChannelsQueue[i]][j].DateTime.ToOADate();
							relativeDateTime = lastTime * (dStruct.viewYMin - valuePointSeries[drawChannelsQueue[i]][j + 1].Value) /
								(valuePointSeries[drawChannelsQueue[i]][j].Value - valuePointSeries[drawChannelsQueue[i]][j + 1].Value);
							valuePoint2.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width * (valuePointSeries[drawChannelsQueue[i]][j + 1].DateTime.ToOADate() -
								relativeDateTime - viewXMin) / (viewXMax - viewXMin));
							valuePoint2.Y = chartAreaRectangle.Y + chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING;
							f_LineWasDrawn = 1;
						}

						// The last series in the queue, which is the active channel, is drawn with
						// the white pen. All other series use the pen of their channel number.
						if (f_LineWasDrawn == 1)
							if (i == drawChannelsQueue.Length - 1) g.DrawLine(whitePen, valuePoint1, valuePoint2);
							else g.DrawLine(channelPen[dStruct.channelNumber[drawChannelsQueue[i]]], valuePoint1, valuePoint2);
					}
				}


				//Рисование активной уставки
				Point setpointOffset1 = new Point();
				// Setpoint bands are drawn only for the active channel, and only when its series
				// exists and the channel is enabled. Each enabled setpoint type gets its own row,
				// 15 px above the previous one.
				Point setpointOffset2 = new Point();
				if (setpointPointSeries[dStruct.activeChannelIndex] != null && dStruct.channelEnabled[dStruct.channelNumber[dStruct.activeChannelIndex]] == 1)
					for (Byte setpointType = 0; setpointType < 4; setpointType++) {
						//Если уставка выключена в параметрах архиватора, то тогда она не отображается
						if (dStruct.setpointEnabled[dStruct.channelNumber[dStruct.activeChannelIndex]][setpointType] != 1) continue;
						// Consecutive pairs of setpoint samples form the band segments, and pairs
						// that touch an empty sample are skipped.
						for (Int32 i = 0; i < setpointPointSeries[dStruct.activeChannelIndex].Count - 1; i++) {
							if (setpointPointSeries[dStruct.activeChannelIndex][i].EmptyFlag != 0) continue;

							if (setpointPointSeries[dStruct.activeChannelIndex][i + 1].EmptyFlag != 0) continue;

							// Extracts bit setpointType of each sample's mask, so set1 and set2
							// are the states at the two ends of the segment.
							Byte set1 = (Byte)((setpointPointSeries[dStruct.activeChannelIndex][i].Setpoint >> setpointType) & 1);
							Byte set2 = (Byte)((setpointPointSeries[dStruct.activeChannelIndex][i + 1].Setpoint >> setpointType) & 1);
							setpointOffset1.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width * (setpointPointSeries[dStruct.activeChannelIndex][i].DateTime.ToOADate() - viewXMin) / (viewXMax - viewXMin));
							setpointOffset2.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width * (setpointPointSeries[dStruct.activeChannelIndex][i + 1].DateTime.ToOADate() - viewXMin) / (viewXMax - viewXMin));
							// The state pair chooses the shape: 0 then 0 draws a thin baseline; 1
							// then 0 draws a triangle falling from 6 px high to the baseline; 0
							// then 1 draws one rising to 6 px; 1 then 1 draws a filled 6 px bar.
							if (set1 == 0 && set2 == 0) { //Рисуем горизонтальную линию
								setpointOffset2.Y = setpointOffset1.Y = chartAreaRectangle.Y + chartAreaRectangle.Height - CHARTAREA_TOP_PADDING * setpointType;
								g.DrawLine(setpointPen[setpointType], setpointOffset1, setpointOffset2);
							}
							else if (set1 == 1 && set2 == 0) { //Рисуем прямоугольный треугольник
								// The shapes sit 1 px below the baseline and reach 6 px up from
								// there. The first point's Y is the baseline and the second
								// point's Y is the top.
								setpointOffset2.Y = setpointOffset1.Y = chartAreaRectangle.Y + chartAreaRectangle.Height - CHARTAREA_TOP_PADDING * setpointType + 1;
								setpointOffset2.Y -= 6;
								Point[] arrowPoints = new Point[]{new Point(setpointOffset1.X, setpointOffset2.Y),
									new Point(setpointOffset2.X, setpointOffset1.Y), new Point(setpointOffset1.X, setpointOffset1.Y)};
								g.FillPolygon(setpointBrush[setpointType], arrowPoints);
							}
							else if (set1 == 0 && set2 == 1)  { //Рисуем треугольник по направлению переднего фронта
								setpointOffset2.Y = setpointOffset1.Y = chartAreaRectangle.Y + chartAreaRectangle.Height - CHARTAREA_TOP_PADDING * setpointType + 1;
								setpointOffset2.Y -= 6;
								Point[] arrowPoints = new Point[]{new Point(setpointOffset1.X, setpointOffset1.Y),
									new Point(setpointOffset2.X, setpointOffset2.Y), new Point(setpointOffset2.X, setpointOffset1.Y)};
								g.FillPolygon(setpointBrush[setpointType], arrowPoints);
							}
							else { //Рисуем прямоугольник
								setpointOffset2.Y = setpointOffset1.Y = chartAreaRectangle.Y + chartAreaRectangle.Height - CHARTAREA_TOP_PADDING * setpointType + 1;
								setpointOffset2.Y -= 6;
								g.FillRectangle(setpointBrush[setpointType], setpointOffset1.X, setpointOffset2.Y, setpointOffset2.X - setpointOffset1.X, 6);
							}
						}
					}


				//Рисование аварий и тревог
				if (flagSeries != null)
					for (Int32 i = 0; i < flagSeries.Count; i++) {
						// A vertical line through the full chart area height, including the
						// setpoint strip, in the colour of the flag code.
						if (flagSeries[i].Code < 1 || flagSeries[i].Code > 4) continue;
						Double flagPosition = chartAreaRectangle.X + chartAreaRectangle.Width *
							(flagSeries[i].DateTime.ToOADate() - viewXMin) / (viewXMax - viewXMin);
						g.DrawLine(flagPen[flagSeries[i].Code - 1], (Int32)flagPosition, chartAreaRectangle.Y,
							(Int32)flagPosition, chartAreaRectangle.Y + chartAreaRectangle.Height);
					}

				//Рисование активного флага
				if (dStruct.activeFlagIndex != -1) {
					// activeFlagIndex counts only entries of
					// Main.archiveStruct.StartStopFlagStructs whose code is 1 to 4, and finder
					// tracks that count. For example, with codes 0, 2, 5, 1 and activeFlagIndex 1,
					// the match is the fourth entry. If the matched flag lies outside the view,
					// the loop stops without drawing white markers.
					Int32 finder = -1;
					for (Int32 i = 0; i < Main.archiveStruct.StartStopFlagStructs.Length; i++) {
						if (Main.archiveStruct.StartStopFlagStructs[i].Code < 1 || Main.archiveStruct.StartStopFlagStructs[i].Code > 4)
							continue;
						finder++;
						if (dStruct.activeFlagIndex != finder) continue;
						if (Main.archiveStruct.StartStopFlagStructs[i].DateTime < dStruct.viewXMin ||
							Main.archiveStruct.StartStopFlagStructs[i].DateTime > dStruct.viewXMax) break;
						Int32 flagPos = chartAreaRectangle.X + (Int32)(chartAreaRectangle.Width *
							(Main.archiveStruct.StartStopFlagStructs[i].DateTime.ToOADate() - viewXMin) / (viewXMax - viewXMin));
						g.FillPolygon(whiteBrush, new Point[]{new Point(flagPos - 5, chartAreaRectangle.Y - 5),
							new Point(flagPos, chartAreaRectangle.Y), new Point(flagPos + 5, chartAreaRectangle.Y - 5)});
						g.FillPolygon(whiteBrush, new Point[]{new Point(flagPos - 5, chartAreaRectangle.Y + chartAreaRectangle.Height + 5),
							new Point(flagPos, chartAreaRectangle.Y + chartAreaRectangle.Height),
							new Point(flagPos + 5, chartAreaRectangle.Y + chartAreaRectangle.Height + 5)});
						break;
					}
				}

				//Рисует полосу возле оси X
				g.FillRectangle(backgroundBrush, chartAreaRectangle.X - 2, chartAreaRectangle.Y + chartAreaRectangle.Height -
					CHARTAREA_BOTTOM_PADDING + 1, chartAreaRectangle.Width + 4, 4);
				// The 4 px band painted just before this call covers the gap between the value
				// axis and the setpoint strip. It is drawn after the traces and flags, so any line
				// passing through that gap is hidden there.
				g.Save();

				//Рисует курсоры и результаты поиска на копии графика
				Byte form13ShowFlag;
				// Search state is copied under Main.lockFindParametrs, separately from the
				// settings lock, so the two locks are never held together here.
				Main.FindParametrsStruct findParametrsStruct;
				lock (Main.lockFindParametrs) {
					form13ShowFlag = Interface.form13ShowFlag;
					findParametrsStruct = Main.findParametrsStruct;
				}
				// Cursors and search markers are drawn on a clone, so chartBitmap itself never
				// contains them; DrawCursor can later redraw them on a fresh clone. The clone is
				// not disposed here; it goes to Interface.DrawArchiveInterface on the form's
				// thread.
				if (dStruct.archiveMode == 1 || (form13ShowFlag == 1 && findParametrsStruct.SuccessFindFlag == 1)) {
					Bitmap chartBitmapCopy;
					Graphics g1;
					try {
						chartBitmapCopy = (Bitmap)chartBitmap.Clone();
						g1 = Graphics.FromImage(chartBitmapCopy);
					}
					catch (OutOfMemoryException) {
						Interface.MessageBoxFunc(Form1.SelfRef, "Операция не может быть выполнена, недостаточно ресурсов", "Внимание");
						return 1;
					}
					catch {
						Interface.MessageBoxFunc(Form1.SelfRef, "Операция не может быть выполнена, неизвестная ошибка", "Внимание");
						return 1;
					}

					// In archive mode 1 each cursor within the view gets a full-height line and
					// two 5 px triangles pointing at the area's top and bottom edges. DrawCursor
					// draws the same shapes.
					if (dStruct.archiveMode == 1) {
						SolidBrush[] cursorBrushes = new SolidBrush[2];
						Pen[] cursorPens = new Pen[2];
						for (Byte i = 0; i < 2; i++) {
							cursorBrushes[i] = new SolidBrush(cursorColor[i]);
							cursorPens[i] = new Pen(cursorBrushes[i], 1);
						}
						Int32[] cursorXOffset = new Int32[2];
						for (Byte i = 0; i < 2; i++)
							if (dStruct.cursorDateTimePosition[i] >= dStruct.viewXMin && dStruct.cursorDateTimePosition[i] <= dStruct.viewXMax) {

								cursorXOffset[i] = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width *
									(dStruct.cursorDateTimePosition[i].ToOADate() - viewXMin) / (viewXMax - viewXMin));
								g1.DrawLine(cursorPens[i], cursorXOffset[i], chartAreaRectangle.Y,
									cursorXOffset[i], chartAreaRectangle.Y + chartAreaRectangle.Height);
								g1.FillPolygon(cursorBrushes[i], new Point[]{new Point(cursorXOffset[i] - 5, chartAreaRectangle.Y - 5),
									new Point(cursorXOffset[i], chartAreaRectangle.Y), new Point(cursorXOffset[i] + 5, chartAreaRectangle.Y - 5)});
								g1.FillPolygon(cursorBrushes[i], new Point[]{new Point(cursorXOffset[i] - 5, chartAreaRectangle.Y +
									chartAreaRectangle.Height + 5), new Point(cursorXOffset[i], chartAreaRectangle.Y + chartAreaRectangle.Height),
									new Point(cursorXOffset[i] + 5, chartAreaRectangle.Y + chartAreaRectangle.Height + 5)});
							}
						for (Byte i = 0; i < 2; i++) {
							cursorBrushes[i].Dispose(); cursorPens[i].Dispose();
						}
					}
					if (form13ShowFlag == 1 && findParametrsStruct.SuccessFindFlag == 1) {
						// Time result: a vertical line reaching 6 px beyond the area, plus three
						// shrinking strokes (12, 8 and 4 px wide) at each end that form an
						// arrowhead.
						if (findParametrsStruct.FindResultType == 0) { //В режиме Time запрашиваем дату и смещение
							if (findParametrsStruct.FindDateTime >= dStruct.viewXMin && findParametrsStruct.FindDateTime <=
								dStruct.viewXMax) {

								SolidBrush findBrush = new SolidBrush(Interface.whiteColor);
								Pen findPen = new Pen(findBrush, 1);
								Double findXPosition = (chartAreaRectangle.X + chartAreaRectangle.Width *
									(findParametrsStruct.FindDateTime.ToOADate() - viewXMin) / (viewXMax - viewXMin));
								g1.DrawLine(findPen, (Int32)(findXPosition), chartAreaRectangle.Y - 6,
									(Int32)(findXPosition), chartAreaRectangle.Y + chartAreaRectangle.Height + 6);
								g1.DrawLine(findPen, (Int32)(findXPosition - 6), chartAreaRectangle.Y - 6,
									(Int32)(findXPosition + 6), chartAreaRectangle.Y - 6);
								g1.DrawLine(findPen, (Int32)(findXPosition - 4), chartAreaRectangle.Y - 4,
									(Int32)(findXPosition + 4), chartAreaRectangle.Y - 4);
								g1.DrawLine(findPen, (Int32)(findXPosition - 2), chartAreaRectangle.Y - 2,
									(Int32)(findXPosition + 2), chartAreaRectangle.Y - 2);
								g1.DrawLine(findPen, (Int32)(findXPosition - 6), chartAreaRectangle.Y +
									chartAreaRectangle.Height + 6, (Int32)(findXPosition + 6), chartAreaRectangle.Y +
									chartAreaRectangle.Height + 6);
								g1.DrawLine(findPen, (Int32)(findXPosition - 4), chartAreaRectangle.Y +
									chartAreaRectangle.Height + 4, (Int32)(findXPosition + 4), chartAreaRectangle.Y +
									chartAreaRectangle.Height + 4);
								g1.DrawLine(findPen, (Int32)(findXPosition - 2), chartAreaRectangle.Y +
									chartAreaRectangle.Height + 2, (Int32)(findXPosition + 2), chartAreaRectangle.Y +
									chartAreaRectangle.Height + 2);
								findBrush.Dispose();
								findPen.Dispose();
							}
						} else if (findParametrsStruct.FindResultType == 1) {//В режиме Value запрашиваем значение
							try {
								// Value result: the raw sample is normalised with the channel's
								// Min and Max to match the view scale. For example, Min 0, Max 50
								// and a raw 20 give 0.4. An out-of-range offset or channel index
								// throws, is reported by the catch below, and makes the method
								// return 1 without posting a bitmap.
								DateTime dt = Main.archiveStruct.DateTime[findParametrsStruct.FindValueResultOffset];
								if (dt >= dStruct.viewXMin && dt <= dStruct.viewXMax &&
									dStruct.channelEnabled[Main.archiveStruct.ChannelStructs[findParametrsStruct.FindValueResultChannelIndex].ChannelNumber] == 1) {
									Single value = (Main.archiveStruct.ChannelStructs[findParametrsStruct.FindValueResultChannelIndex].Value[findParametrsStruct.FindValueResultOffset] -
										Main.archiveStruct.ChannelStructs[findParametrsStruct.FindValueResultChannelIndex].Min) / (Main.archiveStruct.ChannelStructs[findParametrsStruct.FindValueResultChannelIndex].Max -
										Main.archiveStruct.ChannelStructs[findParametrsStruct.FindValueResultChannelIndex].Min);
									if (value >= dStruct.viewYMin && value <= dStruct.viewYMax) {
										SolidBrush findBrush = new SolidBrush(Interface.whiteColor);
										Pen findPen = new Pen(findBrush, 1);
										Point findPosition = new Point();
										findPosition.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width * (dt.ToOADate() - viewXMin) / (viewXMax - viewXMin));
										findPosition.Y = (Int32)(chartAreaRectangle.Y + (chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING) *
											(dStruct.viewYMax - value) / (dStruct.viewYMax - dStruct.viewYMin));
										// A 21×20 filled box sits above the point, and paired
										// strokes converge downward to 2 px above it.
										g1.FillRectangle(findBrush, findPosition.X - 10, findPosition.Y - 32, 21, 20);
										g1.DrawLine(findPen, findPosition.X - 10, findPosition.Y - 12, findPosition.X, findPosition.Y - 2);
										g1.DrawLine(findPen, findPosition.X + 10, findPosition.Y - 12, findPosition.X, findPosition.Y - 2);
										g1.DrawLine(findPen, findPosition.X - 8, findPosition.Y - 12, findPosition.X, findPosition.Y - 4);
										g1.DrawLine(findPen, findPosition.X + 8, findPosition.Y - 12, findPosition.X, findPosition.Y - 4);
										g1.DrawLine(findPen, findPosition.X - 6, findPosition.Y - 12, findPosition.X, findPosition.Y - 6);
										g1.DrawLine(findPen, findPosition.X + 6, findPosition.Y - 12, findPosition.X, findPosition.Y - 6);
										g1.DrawLine(findPen, findPosition.X - 4, findPosition.Y - 12, findPosition.X, findPosition.Y - 8);
										g1.DrawLine(findPen, findPosition.X + 4, findPosition.Y - 12, findPosition.X, findPosition.Y - 8);
										g1.DrawLine(findPen, findPosition.X - 2, findPosition.Y - 12, findPosition.X, findPosition.Y - 10);
										g1.DrawLine(findPen, findPosition.X + 2, findPosition.Y - 12, findPosition.X, findPosition.Y - 10);
										findBrush.Dispose();
										findPen.Dispose();
									}
								}
							}
							catch {
								Interface.MessageBoxFunc(Form1.SelfRef, "Операция не может быть выполнена, неизвестная ошибка", "Внимание");
								return 1;
							}
						} else if (findParametrsStruct.FindResultType == 2) { //В режиме Event запрашиваем дату
							// Event result: the same arrowhead marker as a time result, placed at
							// the record's timestamp, and only when that record's channel is
							// enabled.
							try {
								DateTime dt = Main.archiveStruct.DateTime[findParametrsStruct.FindEventResultOffset];
								if (dt >= dStruct.viewXMin && dt <= dStruct.viewXMax &&
									dStruct.channelEnabled[Main.archiveStruct.ChannelStructs[findParametrsStruct.FindEventResultChannelIndex].ChannelNumber] == 1) {
									SolidBrush findBrush = new SolidBrush(Interface.whiteColor);
									Pen findPen = new Pen(findBrush, 1);
									Double findXPosition = chartAreaRectangle.X + chartAreaRectangle.Width * (dt.ToOADate() - viewXMin) / (viewXMax - viewXMin);
									g1.DrawLine(findPen, (Int32)(findXPosition), chartAreaRectangle.Y - 6,
										(Int32)(findXPosition), chartAreaRectangle.Y + chartAreaRectangle.Height + 6);
									g1.DrawLine(findPen, (Int32)(findXPosition - 6), chartAreaRectangle.Y - 6,
										(Int32)(findXPosition + 6), chartAreaRectangle.Y - 6);
									g1.DrawLine(findPen, (Int32)(findXPosition - 4), chartAreaRectangle.Y - 4,
										(Int32)(findXPosition + 4), chartAreaRectangle.Y - 4);
									g1.DrawLine(findPen, (Int32)(findXPosition - 2), chartAreaRectangle.Y - 2,
										(Int32)(findXPosition + 2), chartAreaRectangle.Y - 2);
									g1.DrawLine(findPen, (Int32)(findXPosition - 6), chartAreaRectangle.Y +
										chartAreaRectangle.Height + 6, (Int32)(findXPosition + 6), chartAreaRectangle.Y +
										chartAreaRectangle.Height + 6);
									g1.DrawLine(findPen, (Int32)(findXPosition - 4), chartAreaRectangle.Y +
										chartAreaRectangle.Height + 4, (Int32)(findXPosition + 4), chartAreaRectangle.Y +
										chartAreaRectangle.Height + 4);
									g1.DrawLine(findPen, (Int32)(findXPosition - 2), chartAreaRectangle.Y +
										chartAreaRectangle.Height + 2, (Int32)(findXPosition + 2), chartAreaRectangle.Y +
										chartAreaRectangle.Height + 2);
									findBrush.Dispose();
									findPen.Dispose();
								}
							}
							catch {
								Interface.MessageBoxFunc(Form1.SelfRef, "Операция не может быть выполнена, неизвестная ошибка", "Внимание");
								return 1;
							}
						}
					}
					g1.Save();
					// BeginInvoke returns at once, so drawing does not wait for the form to show
					// the bitmap.
					Form1.SelfRef.BeginInvoke(new Interface.DrawArchiveDelegate(Interface.DrawArchiveInterface), chartBitmapCopy);
					g1.Dispose();
				} else Form1.SelfRef.BeginInvoke(new Interface.DrawArchiveDelegate(Interface.DrawArchiveInterface), (Bitmap)chartBitmap.Clone());

				// Set only on the path that reached BeginInvoke.
				chartIsDraw = 1;

				// Each GDI object made for this call is released here. Posted clones are separate
				// bitmaps and stay valid.
				g.Dispose();
				backgroundBrush.Dispose();
				chartAreaBackgroundBrush.Dispose();
				gridBrush.Dispose();
				axisBrush.Dispose();
				foreColorBrush.Dispose();
				whiteBrush.Dispose();
				whitePen.Dispose();
				scrollBarContourBrush.Dispose();
				scrollBarThumbBrush.Dispose();
				scrollBarContourPen.Dispose();
				scrollBarThumbPen.Dispose();
				gridPen.Dispose();
				axisPen.Dispose();
				backgroundPen.Dispose();
				for (Byte i = 0; i < 4; i++) {
					flagPen[i].Dispose();
					flagBrush[i].Dispose();
					setpointPen[i].Dispose();
					setpointBrush[i].Dispose();
				}
				for (Byte i = 0; i < 24; i++) {
					channelPen[i].Dispose();
					channelBrush[i].Dispose();
				}
				f.Dispose();
			}
			return 0;
		}

		/// <summary>
		/// Отрисовка курсоров
		/// </summary>
		/// <param name="viewXMin">Нижняя граница интервала по оси X</param>
		/// <param name="viewXMax">Верхняя граница интервала по оси X</param>
		/// <param name="viewYMin">Нижняя граница интервала по оси Y</param>
		/// <param name="viewYMax">Верняя граница интервала по оси Y</param>
		/// <param name="dateTimeCursorPosition">Массив из двух элементов - координат курсоров</param>
		/// <param name="rectangle">Прямоугольник области рисования</param>
		public static void DrawCursor (DateTime viewXMin, DateTime viewXMax, Single viewYMin,
			Single viewYMax, DateTime[] dateTimeCursorPosition, Rectangle rectangle)
		{
			// Repaints the two cursors and any search marker on a fresh clone of chartBitmap and
			// installs it directly as pictureBox1.BackgroundImage, so it has to run on the form's
			// thread; MouseMove calls it while a cursor is dragged. X positions use
			// chartAreaRectangle and the given view, while the cursor lines span the rectangle
			// argument. viewYMin and viewYMax are used only by the value-result marker.
			Bitmap curBitmap;
			Graphics g;
			Double xMin = viewXMin.ToOADate(), xMax = viewXMax.ToOADate();
			Int32[] cursorXOffset = new Int32[2];
			
			Byte form13ShowFlag;
			Main.FindParametrsStruct findParametrsStruct;
			// Search state is copied before lockChart is taken, so Main.lockFindParametrs is not
			// nested inside lockChart here.
			lock (Main.lockFindParametrs) {
				form13ShowFlag = Interface.form13ShowFlag;
				findParametrsStruct = Main.findParametrsStruct;
			}

			lock (lockChart) {
				try {
					// Before the first DrawArchive, chartBitmap is null, so Clone throws and the
					// general catch below reports it.
					curBitmap = (Bitmap)chartBitmap.Clone();
					g = Graphics.FromImage(curBitmap);
				}
				catch (OutOfMemoryException) {
					MessageBox.Show("Операция не может быть выполнена, недостаточно ресурсов", "Внимание", MessageBoxButtons.OK);
					return;
				}
				catch {
					MessageBox.Show(Form1.SelfRef, "Операция не может быть выполнена, неизвестная ошибка", "Внимание", MessageBoxButtons.OK);
					return;
				}
				
				for (Byte i = 0; i < 2; i++)
					if (dateTimeCursorPosition[i] >= viewXMin && dateTimeCursorPosition[i] <= viewXMax) {
						SolidBrush cursorBrush = new SolidBrush(cursorColor[i]);
						Pen cursorPen = new Pen(cursorBrush, 1);
						cursorXOffset[i] = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width *
							(dateTimeCursorPosition[i].ToOADate() - xMin) / (xMax - xMin));
						g.DrawLine(cursorPen, cursorXOffset[i], rectangle.Y, cursorXOffset[i], rectangle.Y + rectangle.Height);
						g.FillPolygon(cursorBrush, new Point[]{new Point(cursorXOffset[i] - 5, rectangle.Y - 5), new Point(cursorXOffset[i], rectangle.Y),
							new Point(cursorXOffset[i] + 5, rectangle.Y - 5)});
						g.FillPolygon(cursorBrush, new Point[]{new Point(cursorXOffset[i] - 5, rectangle.Y + rectangle.Height + 5),
							new Point(cursorXOffset[i], rectangle.Y + rectangle.Height), new Point(cursorXOffset[i] + 5, rectangle.Y + rectangle.Height + 5)});
						cursorBrush.Dispose(); cursorPen.Dispose();
					}
				if (form13ShowFlag == 1 && findParametrsStruct.SuccessFindFlag == 1) {
					if (findParametrsStruct.FindResultType == 0) {
						if (findParametrsStruct.FindDateTime >= viewXMin && findParametrsStruct.FindDateTime <=
							viewXMax) {

							SolidBrush findBrush = new SolidBrush(Interface.whiteColor);
							Pen findPen = new Pen(findBrush, 1);
							Double findXPosition = (chartAreaRectangle.X + chartAreaRectangle.Width *
								(findParametrsStruct.FindDateTime.ToOADate() - xMin) / (xMax - xMin));
							g.DrawLine(findPen, (Int32)(findXPosition), chartAreaRectangle.Y - 6,
								(Int32)(findXPosition), chartAreaRectangle.Y + chartAreaRectangle.Height + 6);
							g.DrawLine(findPen, (Int32)(findXPosition - 6), chartAreaRectangle.Y - 6,
								(Int32)(findXPosition + 6), chartAreaRectangle.Y - 6);
							g.DrawLine(findPen, (Int32)(findXPosition - 4), chartAreaRectangle.Y - 4,
								(Int32)(findXPosition + 4), chartAreaRectangle.Y - 4);
							g.DrawLine(findPen, (Int32)(findXPosition - 2), chartAreaRectangle.Y - 2,
								(Int32)(findXPosition + 2), chartAreaRectangle.Y - 2);
							g.DrawLine(findPen, (Int32)(findXPosition - 6), chartAreaRectangle.Y +
								chartAreaRectangle.Height + 6, (Int32)(findXPosition + 6), chartAreaRectangle.Y +
								chartAreaRectangle.Height + 6);
							g.DrawLine(findPen, (Int32)(findXPosition - 4), chartAreaRectangle.Y +
								chartAreaRectangle.Height + 4, (Int32)(findXPosition + 4), chartAreaRectangle.Y +
								chartAreaRectangle.Height + 4);
							g.DrawLine(findPen, (Int32)(findXPosition - 2), chartAreaRectangle.Y +
								chartAreaRectangle.Height + 2, (Int32)(findXPosition + 2), chartAreaRectangle.Y +
								chartAreaRectangle.Height + 2);
							findBrush.Dispose();
							findPen.Dispose();
						}
					} else if (findParametrsStruct.FindResultType == 1) {
						try {
							Byte channelEnabled;
							// Channel visibility comes from Main.channelEnabled rather than from a
							// draw struct. Here Main.lockChartArchiveParametrs is taken while
							// lockChart is held, so code nesting these two locks must take them in
							// the same order.
							lock (Main.lockChartArchiveParametrs)
							channelEnabled = Main.channelEnabled[Main.archiveStruct.ChannelStructs[findParametrsStruct.FindValueResultChannelIndex].ChannelNumber];
							
							DateTime dt = Main.archiveStruct.DateTime[findParametrsStruct.FindValueResultOffset];
							if (dt >= viewXMin && dt <= viewXMax &&
								channelEnabled == 1) {
								Single value = (Main.archiveStruct.ChannelStructs[findParametrsStruct.FindValueResultChannelIndex].Value[findParametrsStruct.FindValueResultOffset] -
									Main.archiveStruct.ChannelStructs[findParametrsStruct.FindValueResultChannelIndex].Min) / (Main.archiveStruct.ChannelStructs[findParametrsStruct.FindValueResultChannelIndex].Max -
									Main.archiveStruct.ChannelStructs[findParametrsStruct.FindValueResultChannelIndex].Min);
								if (value >= viewYMin && value <= viewYMax) {
									SolidBrush findBrush = new SolidBrush(Interface.whiteColor);
									Pen findPen = new Pen(findBrush, 1);
									Point findPosition = new Point();
									findPosition.X = (Int32)(chartAreaRectangle.X + chartAreaRectangle.Width * (dt.ToOADate() - xMin) / (xMax - xMin));
									findPosition.Y = (Int32)(chartAreaRectangle.Y + (chartAreaRectangle.Height - CHARTAREA_BOTTOM_PADDING) *
										(viewYMax - value) / (viewYMax - viewYMin));
									g.FillRectangle(findBrush, findPosition.X - 10, findPosition.Y - 32, 21, 20);
									g.DrawLine(findPen, findPosition.X - 10, findPosition.Y - 12, findPosition.X, findPosition.Y - 2);
									g.DrawLine(findPen, findPosition.X + 10, findPosition.Y - 12, findPosition.X, findPosition.Y - 2);
									g.DrawLine(findPen, findPosition.X - 8, findPosition.Y - 12, findPosition.X, findPosition.Y - 4);
									g.DrawLine(findPen, findPosition.X + 8, findPosition.Y - 12, findPosition.X, findPosition.Y - 4);
									g.DrawLine(findPen, findPosition.X - 6, findPosition.Y - 12, findPosition.X, findPosition.Y - 6);
									g.DrawLine(findPen, findPosition.X + 6, findPosition.Y - 12, findPosition.X, findPosition.Y - 6);
									g.DrawLine(findPen, findPosition.X - 4, findPosition.Y - 12, findPosition.X, findPosition.Y - 8);
									g.DrawLine(findPen, findPosition.X + 4, findPosition.Y - 12, findPosition.X, findPosition.Y - 8);
									g.DrawLine(findPen, findPosition.X - 2, findPosition.Y - 12, findPosition.X, findPosition.Y - 10);
									g.DrawLine(findPen, findPosition.X + 2, findPosition.Y - 12, findPosition.X, findPosition.Y - 10);
									findBrush.Dispose();
									findPen.Dispose();
								}
							}
						}
						catch {
							Interface.MessageBoxFunc(Form1.SelfRef, "Операция не может быть выполнена, неизвестная ошибка", "Внимание");
							return;
						}
					} else if (findParametrsStruct.FindResultType == 2) {
						try {
							Byte channelEnabled;
							lock (Main.lockChartArchiveParametrs) {
							channelEnabled = Main.channelEnabled[Main.archiveStruct.ChannelStructs[findParametrsStruct.FindEventResultChannelIndex].ChannelNumber];
							}
							DateTime dt = Main.archiveStruct.DateTime[findParametrsStruct.FindEventResultOffset];
							if (dt >= viewXMin && dt <= viewXMax &&
								channelEnabled == 1) {
								SolidBrush findBrush = new SolidBrush(Interface.whiteColor);
								Pen findPen = new Pen(findBrush, 1);
								Double findXPosition = chartAreaRectangle.X + chartAreaRectangle.Width * (dt.ToOADate() - xMin) / (xMax - xMin);
								g.DrawLine(findPen, (Int32)(findXPosition), chartAreaRectangle.Y - 6,
									(Int32)(findXPosition), chartAreaRectangle.Y + chartAreaRectangle.Height + 6);
								g.DrawLine(findPen, (Int32)(findXPosition - 6), chartAreaRectangle.Y - 6,
									(Int32)(findXPosition + 6), chartAreaRectangle.Y - 6);
								g.DrawLine(findPen, (Int32)(findXPosition - 4), chartAreaRectangle.Y - 4,
									(Int32)(findXPosition + 4), chartAreaRectangle.Y - 4);
								g.DrawLine(findPen, (Int32)(findXPosition - 2), chartAreaRectangle.Y - 2,
									(Int32)(findXPosition + 2), chartAreaRectangle.Y - 2);
								g.DrawLine(findPen, (Int32)(findXPosition - 6), chartAreaRectangle.Y +
									chartAreaRectangle.Height + 6, (Int32)(findXPosition + 6), chartAreaRectangle.Y +
									chartAreaRectangle.Height + 6);
								g.DrawLine(findPen, (Int32)(findXPosition - 4), chartAreaRectangle.Y +
									chartAreaRectangle.Height + 4, (Int32)(findXPosition + 4), chartAreaRectangle.Y +
									chartAreaRectangle.Height + 4);
								g.DrawLine(findPen, (Int32)(findXPosition - 2), chartAreaRectangle.Y +
									chartAreaRectangle.Height + 2, (Int32)(findXPosition + 2), chartAreaRectangle.Y +
									chartAreaRectangle.Height + 2);
								findBrush.Dispose();
								findPen.Dispose();
							}
						}
						catch {
							Interface.MessageBoxFunc(Form1.SelfRef, "Операция не может быть выполнена, неизвестная ошибка", "Внимание");
							return;
						}
					}
				}
				g.Save();
				// The previous background image is disposed before curBitmap replaces it. From
				// here on the picture box holds curBitmap, which is why it is not disposed in this
				// method.
				if (Form1.SelfRef.pictureBox1.BackgroundImage != null)
					Form1.SelfRef.pictureBox1.BackgroundImage.Dispose();
				Form1.SelfRef.pictureBox1.BackgroundImage = curBitmap;
				
				g.Dispose();
			}
		}

		///<summary>Метод управляющий приближением графика</summary> 
		public static void ZoomIn() {
			DateTime viewXMin, viewXMax;
			Single viewYMin, viewYMax;
			lock(Main.lockChartArchiveParametrs) {
				viewXMin = Main.currentXMin;
				viewXMax = Main.currentXMax;
				viewYMin = Main.currentYMin;
				viewYMax = Main.currentYMax;
			}
			Rectangle chartArea;
			// The layout copy taken here is not used by the zoom arithmetic below.
			lock (lockChart) chartArea = chartAreaRectangle;
			
			Byte xZoomInLimit = 0;
			Byte yZoomInLimit = 0;

			// The view from before the zoom; it is added to the history only after the new bounds
			// have been published.
			Main.ZoomHistoryStruct zoomHistoryStruct = new Main.ZoomHistoryStruct();
			zoomHistoryStruct.xMax = viewXMax;
			zoomHistoryStruct.xMin = viewXMin;
			zoomHistoryStruct.yMax = viewYMax;
			zoomHistoryStruct.yMin = viewYMin;
			// A quarter of the span is trimmed from each side. For example, an 8 h view becomes
			// the middle 4 h.
			Double viewRange = (viewXMax - viewXMin).TotalSeconds / 4;
			viewXMin = viewXMin.AddSeconds(viewRange);
			viewXMax = viewXMax.Subtract(TimeSpan.FromSeconds(viewRange));
			// Three X outcomes. If the whole archive is no longer than the minimum span, the view
			// becomes the whole archive and the limit is reached. If the trimmed span still
			// exceeds CHARTAREA_MIN_WIDTH intervals, it is used as is. Otherwise the span is
			// widened to exactly the minimum, starting at viewXMin or, if that would pass the last
			// record, ending at it. The (Int32) casts truncate to whole seconds.
			if ((Int32)(Main.archiveStruct.DateTime[Main.archiveStruct.DateTime.Length - 1] - Main.archiveStruct.DateTime[0]).TotalSeconds <=
				CHARTAREA_MIN_WIDTH * Main.archiveStruct.Interval) { //Если данных в архиве порядка менее CHARTAREA_MIN_WIDTH точек
				lock(Main.lockChartArchiveParametrs) {
					Main.newXMax = Main.archiveStruct.DateTime[Main.archiveStruct.DateTime.Length - 1];
					Main.newXMin = Main.archiveStruct.DateTime[0];
				}
				xZoomInLimit = 1;
			}
			else if ((Int32)(viewXMax - viewXMin).TotalSeconds > CHARTAREA_MIN_WIDTH * Main.archiveStruct.Interval) {
				lock (Main.lockChartArchiveParametrs) {
					Main.newXMax = viewXMax;
					Main.newXMin = viewXMin;
				}
				xZoomInLimit = 0;
			} else {
				if (viewXMin.AddSeconds(CHARTAREA_MIN_WIDTH * Main.archiveStruct.Interval) <=
					Main.archiveStruct.DateTime[Main.archiveStruct.DateTime.Length - 1])
					viewXMax = viewXMin.AddSeconds(CHARTAREA_MIN_WIDTH * Main.archiveStruct.Interval);
				else {
					viewXMax = Main.archiveStruct.DateTime[Main.archiveStruct.DateTime.Length - 1];
					viewXMin = viewXMax.Subtract(TimeSpan.FromSeconds(CHARTAREA_MIN_WIDTH * Main.archiveStruct.Interval));
				}
				lock (Main.lockChartArchiveParametrs) {
					Main.newXMax = viewXMax;
					Main.newXMin = viewXMin;
				}
				xZoomInLimit = 1;
			}


			// Y works the same way with a floor of 0.1. For example, 0.2 to 0.36 trims 0.04 from
			// each side to give 0.24 to 0.32; that 0.08 range is widened to 0.24 to 0.34. A view
			// whose lower bound exceeds 0.9 is pinned to 0.9 to 1.
			Single viewRatioRange = (viewYMax - viewYMin) / 4;
			viewYMin = viewYMin + viewRatioRange;
			viewYMax = viewYMax - viewRatioRange;
			if (viewYMax - viewYMin >= 0.1f)
				yZoomInLimit = 0;
			else {
				if (viewYMin + 0.1f <= 1) viewYMax = viewYMin + 0.1f;
				else { viewYMax = 1; viewYMin = 0.9f; }
				yZoomInLimit = 1;
			}
			lock (Main.lockChartArchiveParametrs) {
				Main.newYMax = viewYMax;
				Main.newYMin = viewYMin;
			}
			// Set only after both the X and Y bounds have been written, so whoever waits on
			// zoomEvent reads a complete new view.
			Main.zoomEvent.Set();
			lock(Main.lockZoomHistoryList) Main.zoomHistoryList.Add(zoomHistoryStruct);
				// Zoom-in controls are disabled only when both axes hit their limits. Zoom-out and
				// reset controls are always enabled, because the history now has at least one
				// entry.
				if (xZoomInLimit == 1 && yZoomInLimit == 1 ) {
					Form1.SelfRef.увеличитьToolStripMenuItem.Enabled = Form1.SelfRef.toolStripButton7.Enabled = false;
				}
				Form1.SelfRef.toolStripButton12.Enabled = Form1.SelfRef.toolStripButton8.Enabled = true;
				Form1.SelfRef.уменьшитьToolStripMenuItem1.Enabled = Form1.SelfRef.исходныйМасштабToolStripMenuItem.Enabled = true;
			}

		///<summary>Отдаление графика</summary>
		public static void ZoomOut() {
			// Pops the most recent history entry and publishes it as the new view. When that entry
			// is the last one, the zoom-out and reset controls are disabled first. An empty
			// history changes nothing except re-enabling zoom-in.
			lock (Main.lockZoomHistoryList) {
				if (Main.zoomHistoryList.Count > 0) {
					if (Main.zoomHistoryList.Count == 1) {
						Form1.SelfRef.toolStripButton12.Enabled = Form1.SelfRef.toolStripButton8.Enabled = false;
						Form1.SelfRef.уменьшитьToolStripMenuItem1.Enabled = Form1.SelfRef.исходныйМасштабToolStripMenuItem.Enabled = false;
					}
					Main.ZoomHistoryStruct zoomHistoryStruct = Main.zoomHistoryList[Main.zoomHistoryList.Count - 1];
					Main.zoomHistoryList.RemoveAt(Main.zoomHistoryList.Count - 1);
					lock (Main.lockChartArchiveParametrs) {
						Main.newXMax = zoomHistoryStruct.xMax;
						Main.newXMin = zoomHistoryStruct.xMin;
						Main.newYMax = zoomHistoryStruct.yMax;
						Main.newYMin = zoomHistoryStruct.yMin;
						Main.zoomEvent.Set();
					}
				}
			}
			// Zoom-in is re-enabled unconditionally, since any step back leaves room to zoom
			// again.
			Form1.SelfRef.увеличитьToolStripMenuItem.Enabled = Form1.SelfRef.toolStripButton7.Enabled = true;
		}

		///<summary>Масштабирование графика при помощи колёсика мыши</summary>
		public static void graphChart_MouseWheel(Object sender, MouseEventArgs e) {
			// The modifier check is an exact match. Ctrl with the wheel zooms: up calls ZoomIn
			// when toolStripButton7 is enabled, and down calls ZoomOut when toolStripButton8 is
			// enabled. Ctrl+Shift matches neither Ctrl nor Shift, so it falls through to the plain
			// X scroll.
			if (Control.ModifierKeys == Keys.Control) { //Нажат Ctrl, масштабируем по всем осям
				if (e.Delta > 0) {
					if (Form1.SelfRef.toolStripButton7.Enabled) ZoomIn(); else return;
				} else {
					if (Form1.SelfRef.toolStripButton8.Enabled) ZoomOut();
				}
			} else {
				// Wheel scrolling works only on an axis that is currently zoomed, as recorded by
				// the last DrawArchive.
				Byte currentXZoomFlag, currentYZoomFlag;
				lock(lockChart) {
					currentXZoomFlag = xZoomFlag;
					currentYZoomFlag = yZoomFlag;
				}
				// Shift with the wheel shifts the Y view by Main.scrollStepValue, and a plain
				// wheel shifts the X view by Main.scrollStepSeconds. Wheel up moves toward larger
				// values or later times. No range clamping happens in this handler; it only writes
				// the shifted bounds and signals the matching scroll event.
				if (Control.ModifierKeys == Keys.Shift) { //Нажат Shift
					if (currentYZoomFlag == 1) {
						if (e.Delta > 0) {
							lock (Main.lockChartArchiveParametrs) {
								Main.newYMax = Main.currentYMax + Main.scrollStepValue;
								Main.newYMin = Main.currentYMin + Main.scrollStepValue;
							}
							Main.yscrollEvent.Set();
						} else {
							lock (Main.lockChartArchiveParametrs) {
							Main.newYMax = Main.currentYMax - Main.scrollStepValue;
							Main.newYMin = Main.currentYMin - Main.scrollStepValue;
							}
							Main.yscrollEvent.Set();
						}
					}
				} else {
					if (currentXZoomFlag == 1) {
						if (e.Delta > 0) {
							lock (Main.lockChartArchiveParametrs) {
								Main.newXMin = Main.currentXMin.AddSeconds(Main.scrollStepSeconds);
								Main.newXMax = Main.currentXMax.AddSeconds(Main.scrollStepSeconds);
							}
							Main.xscrollEvent.Set();
						} else {
							lock (Main.lockChartArchiveParametrs) {
							Main.newXMin = Main.currentXMin.Subtract(TimeSpan.FromSeconds(Main.scrollStepSeconds));
							Main.newXMax = Main.currentXMax.Subtract(TimeSpan.FromSeconds(Main.scrollStepSeconds));
							}
							Main.xscrollEvent.Set();
						}
					}
				}
			}
		}

		/// <summary>
		/// Обработка событий о нажатии кнопок мыши над графиком
		/// </summary>
		public static void graphChart_MouseDown(Object sender, MouseEventArgs e) {
			// Only the left button matters. Layout, zoom flags, cursors and view bounds are copied
			// under their locks before any hit testing.
			if (e.Button != MouseButtons.Left) return;
			Point mousePosition = new Point(e.X, e.Y);
			Rectangle chartArea, hscrollRectangle, vscrollRectangle;
			Byte archiveMode;
			Byte xZoomFlag, yZoomFlag;
			lock (Main.lockArchiveMode) archiveMode = Main.archiveMode;
			DateTime[] cursorDateTimePosition = new DateTime[2];
			DateTime xMax, xMin;
			Int32[] cursorXOffset = new Int32[2];
			lock (lockChart) {
				chartArea = chartAreaRectangle;
				hscrollRectangle = Graph.hscrollRectangle;
				vscrollRectangle = Graph.vscrollRectangle;
				xZoomFlag = Graph.xZoomFlag;
				yZoomFlag = Graph.yZoomFlag;
			}
			lock (Main.lockChartArchiveParametrs) {
				cursorDateTimePosition[0] = Main.cursorDateTimePosition[0];
				cursorDateTimePosition[1] = Main.cursorDateTimePosition[1];
				xMax = Main.currentXMax; xMin = Main.currentXMin;
			}
			// Cursor pixel positions are computed for hit testing. A cursor outside the view gets
			// Int32.MaxValue / 2, which is far from every pixel and still lets mousePosition.X
			// minus that value stay in range.
			for (Byte i = 0; i < 2; i++)
				if (cursorDateTimePosition[i] >= xMin && cursorDateTimePosition[i] <= xMax)
					cursorXOffset[i] = (Int32)(chartArea.X + chartArea.Width *
						(cursorDateTimePosition[i].ToOADate() - xMin.ToOADate()) / (xMax.ToOADate() - xMin.ToOADate()));
				else cursorXOffset[i] = Int32.MaxValue / 2;
			// A click on the horizontal bar more than 3 px above the plot, and not within 5 px of
			// a cursor's line, recentres the view on the clicked share of the archive. For
			// example, with a 10 h archive, a click at 3/4 of the bar and a 2 h view, the view
			// becomes 6.5 h to 8.5 h. Only the archive end is clamped here. A click near a cursor
			// falls through to the cursor handling below.
			if (xZoomFlag == 1 && mousePosition.Y >= hscrollRectangle.Y && mousePosition.Y <= hscrollRectangle.Y + hscrollRectangle.Height &&
				mousePosition.X >= hscrollRectangle.X && mousePosition.X <= hscrollRectangle.X + hscrollRectangle.Width) {
				if (mousePosition.Y < chartArea.Y - 3 && Math.Abs(mousePosition.X - cursorXOffset[0]) > 5 &&
					Math.Abs(mousePosition.X - cursorXOffset[1]) > 5) {
					// Setting this stops MouseMove from acting until MouseUp resets it.
					thumbTrackerXMouseMove.Set();
					DateTime minXValue = Main.archiveStruct.DateTime[0],
						maxXValue = Main.archiveStruct.DateTime[Main.archiveStruct.DateTime.Length - 1];
					lock (Main.lockChartArchiveParametrs) {
						xMax = Main.currentXMax;
						xMin = Main.currentXMin;
					}
					Int32 viewRange = (Int32)(xMax - xMin).TotalSeconds;
					DateTime centralValue = minXValue.AddSeconds((maxXValue - minXValue).TotalSeconds * (mousePosition.X - hscrollRectangle.X) / hscrollRectangle.Width);
					if ((maxXValue - centralValue).TotalSeconds < viewRange / 2)
						centralValue = maxXValue.Subtract(TimeSpan.FromSeconds(viewRange / 2));
					lock (Main.lockChartArchiveParametrs) {
						Main.newXMin = centralValue.Subtract(TimeSpan.FromSeconds(viewRange / 2));
						Main.newXMax = centralValue.AddSeconds(viewRange / 2);
					}
					Main.xscrollEvent.Set();
					return;
				}
			} else if (yZoomFlag == 1 && mousePosition.Y >= vscrollRectangle.Y && mousePosition.Y <= vscrollRectangle.Y + vscrollRectangle.Height &&
				mousePosition.X >= vscrollRectangle.X && mousePosition.X <= vscrollRectangle.X + vscrollRectangle.Width) {
				// A click on the vertical bar recentres the Y view on the clicked position, with
				// the top of the bar at 1 and the bottom at 0. For example, a click a quarter of
				// the way down with a range of 0.2 gives 0.65 to 0.85. Only the upper bound is
				// clamped here.
				thumbTrackerYMouseMove.Set();
				Single yMax, yMin;
				Single ratio = 0, maxRatioValue = 1;
				lock (Main.lockChartArchiveParametrs) {
					yMax = Main.currentYMax;
					yMin = Main.currentYMin;
				}
				Single viewRange = yMax - yMin;
				Single centralValue = maxRatioValue - (maxRatioValue - ratio) * (mousePosition.Y - vscrollRectangle.Y) / vscrollRectangle.Height;
				if (centralValue > maxRatioValue - viewRange / 2) centralValue = maxRatioValue - viewRange / 2;
				lock (Main.lockChartArchiveParametrs) {
					Main.newYMin = centralValue - viewRange / 2;
					Main.newYMax = centralValue + viewRange / 2;
				}
				Main.yscrollEvent.Set();
				return;
			}
			// In archive mode 1, a click within the chart area's height (±5 px) and within 5 px of
			// a cursor starts dragging that cursor. A drag starts only when
			// Main.refreshCursorThreadClose is already signalled, which is checked without
			// waiting; otherwise the user is asked to wait.
			if (archiveMode == 1) {
				if (mousePosition.Y < chartArea.Y - 5 || mousePosition.Y > chartArea.Y + chartArea.Height + 5) return;
				for (Byte i = 0; i < 2; i++)
					if (Math.Abs(mousePosition.X - cursorXOffset[i]) <=5) {
						if (Main.refreshCursorThreadClose.WaitOne(TimeSpan.Zero)) {
							// Marking the cursor as dragged and starting the wait-screen thread
							// happen together. MouseUp later clears the mark and starts the
							// refresh thread.
							archiveCursorMouseMove[i].Set();
							Interface.cursorWaitScreenThreadExit.Reset();
							new Thread(new ThreadStart(Interface.CursorWaitScreenThread)) { IsBackground = true, Name = "CursorWaitScreenThread" }.Start();
							return;
						}
						MessageBox.Show("Дождитесь завершения предыдущей операции", "Внимание", MessageBoxButtons.OK);
						return;
					}
			} else if (archiveMode == 2)
				if (Form1.SelfRef.toolStripButton7.Enabled) {
					// In mode 2, while zoom-in is still enabled, the press point is clamped into
					// the value plot and stored as the fixed corner of the zoom frame.
					if (mousePosition.X < chartArea.X) mousePosition.X = chartArea.X;
					else
						if (mousePosition.X > chartArea.X + chartArea.Width) mousePosition.X = chartArea.X + chartArea.Width;
					if (mousePosition.Y < chartArea.Y) mousePosition.Y = chartArea.Y;
					else
						if (mousePosition.Y > chartArea.Y + chartArea.Height - CHARTAREA_BOTTOM_PADDING)
							mousePosition.Y = chartArea.Y + chartArea.Height - CHARTAREA_BOTTOM_PADDING;
						zoomPoint[0] = mousePosition;
				} else return;
		}

		/// <summary>
		/// Обработка событий о движении мыши на графиком
		/// </summary>
		public static void graphChart_MouseMove(Object sender, MouseEventArgs e) {
			// Mouse movement is ignored entirely while a scroll-bar click is in progress.
			if (thumbTrackerXMouseMove.WaitOne(TimeSpan.Zero) || thumbTrackerYMouseMove.WaitOne(TimeSpan.Zero)) return;
			Point mousePosition = new Point(e.X, e.Y);
			Byte archiveMode;
			Rectangle chartArea;
			lock(Main.lockArchiveMode) archiveMode = Main.archiveMode;
			lock(lockChart) chartArea = chartAreaRectangle;
			if (archiveMode == 1) {
				// The first cursor whose drag event is set is moved, so each event moves at most
				// one cursor.
				for(Byte i = 0; i < archiveCursorMouseMove.Length; i++)
					if (archiveCursorMouseMove[i].WaitOne(TimeSpan.Zero)) {
						DateTime[] cursorXPosition = new DateTime[2];
						DateTime xMin, xMax;
						Single yMin, yMax;
						Double timeRange;
						lock (Main.lockChartArchiveParametrs) {
							cursorXPosition[0] = Main.cursorDateTimePosition[0];
							cursorXPosition[1] = Main.cursorDateTimePosition[1];
							xMin = Main.currentXMin;
							xMax = Main.currentXMax;
							yMin = Main.currentYMin;
							yMax = Main.currentYMax;
							timeRange = (Main.currentXMax - Main.currentXMin).TotalSeconds;
						}
						// The pointer X becomes a time within the current view, and positions past
						// either edge snap to viewXMin or viewXMax. For example, with area X =
						// 100, Width = 875 and a 3600 s view, X = 537 gives about 1797 s past
						// viewXMin.
						if (mousePosition.X >= chartArea.X && mousePosition.X <= chartArea.X + chartArea.Width)
							cursorXPosition[i] = xMin.AddSeconds((Double)(mousePosition.X - chartArea.X) / (Double)chartArea.Width * timeRange);
						else
							if (mousePosition.X < chartArea.X) cursorXPosition[i] = xMin;
							else cursorXPosition[i] = xMax;
						// The cursor is drawn with the new position before the position is stored,
						// and both are taken from the copy made above.
						DrawCursor(xMin, xMax, yMin, yMax, cursorXPosition, chartArea);
						lock (Main.lockChartArchiveParametrs) Main.cursorDateTimePosition[i] = cursorXPosition[i];
						break;
					}
			} else if (archiveMode == 2) //Выделение области графика для масштабирования
				if (Form1.SelfRef.toolStripButton7.Enabled)
					if (e.Button == MouseButtons.Left) {
						// The moving corner is clamped into the value plot, and the frame is
						// normalised from the two corners. For example, anchor (600, 200) and
						// pointer (400, 100) give X 400, Y 100, Width 200, Height 100.
						if (mousePosition.X < chartArea.X) mousePosition.X = chartArea.X;
						else
							if (mousePosition.X > chartArea.X + chartArea.Width) mousePosition.X = chartArea.X + chartArea.Width;
						if (mousePosition.Y < chartArea.Y) mousePosition.Y = chartArea.Y;
						else
							if (mousePosition.Y > chartArea.Y + chartArea.Height - CHARTAREA_BOTTOM_PADDING)
								mousePosition.Y = chartArea.Y + chartArea.Height - CHARTAREA_BOTTOM_PADDING;
						zoomPoint[1] = mousePosition;
						zoomRectangle.Width = Math.Abs(zoomPoint[0].X - zoomPoint[1].X);
						zoomRectangle.Height = Math.Abs(zoomPoint[0].Y - zoomPoint[1].Y);
						if (zoomPoint[0].X <= zoomPoint[1].X) zoomRectangle.X = zoomPoint[0].X; else zoomRectangle.X = zoomPoint[1].X;
						if (zoomPoint[0].Y <= zoomPoint[1].Y) zoomRectangle.Y = zoomPoint[0].Y; else zoomRectangle.Y = zoomPoint[1].Y;

						Bitmap curBitmap;
						Graphics g;
						try {
							// Only the clone is taken under lockChart; the red frame is drawn on
							// the copy. A second clone becomes the picture box image so that
							// curBitmap can be disposed at the end of this handler.
							lock (lockChart) curBitmap = (Bitmap)chartBitmap.Clone();
							g = Graphics.FromImage(curBitmap);
						}
						catch (OutOfMemoryException) {
							MessageBox.Show("Ошибка выполнения операции, недостаточно оперативной памяти", "Внимание", MessageBoxButtons.OK);
							return;
						}
						catch {
							MessageBox.Show("Неизвестная ошибка", "Внимание", MessageBoxButtons.OK);
							return;
						}
						SolidBrush redBrush = new SolidBrush(Color.Red);
						Pen redPen = new Pen(redBrush, 1);
						g.DrawRectangle(redPen, zoomRectangle);
						g.Save();
						try {
							if (Form1.SelfRef.pictureBox1.BackgroundImage != null) Form1.SelfRef.pictureBox1.BackgroundImage.Dispose();
							Form1.SelfRef.pictureBox1.BackgroundImage = (Bitmap)curBitmap.Clone();
						}
						catch (OutOfMemoryException) {
							MessageBox.Show("Ошибка выполнения операции, недостаточно оперативной памяти", "Внимание", MessageBoxButtons.OK);
							return;
						}
						catch {
							MessageBox.Show("Неизвестная ошибка", "Внимание", MessageBoxButtons.OK);
							return;
						}
						redBrush.Dispose();
						redPen.Dispose();
						g.Dispose();
						curBitmap.Dispose();
					}
		}

		/// <summary>
		/// Обработка событий о отпускании кнопок мыши над графиком
		/// </summary>
		public static void graphChart_MouseUp(Object sender, MouseEventArgs e) {
			if (e.Button != MouseButtons.Left) return;
			Byte archiveMode;
			lock(Main.lockArchiveMode) archiveMode = Main.archiveMode;
			// Scroll-bar tracking ends on any left-button release, in every mode.
			thumbTrackerXMouseMove.Reset(); thumbTrackerYMouseMove.Reset();
			if (archiveMode == 1){
				// Ending a cursor drag clears both drag marks and starts RefreshCursorThread with
				// a copy of both cursor positions taken under Main.lockChartArchiveParametrs.
				if (archiveCursorMouseMove[0].WaitOne(TimeSpan.Zero) || archiveCursorMouseMove[1].WaitOne(TimeSpan.Zero)) {
					archiveCursorMouseMove[0].Reset(); archiveCursorMouseMove[1].Reset();
					Main.RefreshCursorStruct refreshCursorStruct = new Main.RefreshCursorStruct();
					refreshCursorStruct.CursorDateTimePosition = new DateTime[2];
					lock (Main.lockChartArchiveParametrs) {
						refreshCursorStruct.CursorDateTimePosition[0] = Main.cursorDateTimePosition[0];
						refreshCursorStruct.CursorDateTimePosition[1] = Main.cursorDateTimePosition[1];
					}
					new Thread(new ParameterizedThreadStart(Main.RefreshCursorThread)) { IsBackground = true, Name = "RefreshCursorThread" }.Start(refreshCursorStruct);
				}
				return;
			} else if (archiveMode == 2) {
				// A frame with zero width or height does nothing, so a plain click in mode 2 never
				// zooms.
				if (Form1.SelfRef.toolStripButton7.Enabled)
					if (zoomRectangle.Width != 0 && zoomRectangle.Height != 0) {
						DateTime xMax, xMin, viewXMax, viewXMin;
						Single yMax, yMin, viewYMax, viewYMin;
						Rectangle chartArea;
						Byte xZoomInLimit = 0, yZoomInLimit = 0;
						lock (Main.lockChartArchiveParametrs) {
							viewXMax = Main.currentXMax; viewXMin = Main.currentXMin;
							viewYMax = Main.currentYMax; viewYMin = Main.currentYMin;
						}
						lock (lockChart) chartArea = chartAreaRectangle;
						Main.ZoomHistoryStruct zoomHistoryStruct = new Main.ZoomHistoryStruct();
						zoomHistoryStruct.xMax = viewXMax; zoomHistoryStruct.xMin = viewXMin;
						zoomHistoryStruct.yMax = viewYMax; zoomHistoryStruct.yMin = viewYMin;
						// All four frame edges must fall inside the area, or nothing zooms. The
						// top edge maps to the larger value, which is why yMin and yMax are
						// swapped below. For example, with Y = 15, a 355 px plot and a 0 to 1
						// view, frame edges at 86 and 228 give 0.8 and 0.4, which become 0.4 to
						// 0.8.
						if (AxisXValue(zoomRectangle.X, chartArea, viewXMin, viewXMax, out xMin) == 0 &&
							AxisXValue(zoomRectangle.X + zoomRectangle.Width, chartArea, viewXMin, viewXMax, out xMax) == 0 &&
							AxisYValue(zoomRectangle.Y, chartArea, viewYMin, viewYMax, out yMin) == 0 &&
							AxisYValue(zoomRectangle.Y + zoomRectangle.Height, chartArea, viewYMin, viewYMax, out yMax) == 0) {
							if (xMin > xMax) {
								DateTime tempValue = xMin; xMin = xMax; xMax = tempValue;
							}
							if (yMin > yMax) {
								Single tempValue = yMin; yMin = yMax; yMax = tempValue;
							}
							// The same X limits as ZoomIn: the whole archive if it is shorter than
							// the minimum span, the frame's span if it is wider than the minimum,
							// and otherwise the minimum span anchored at xMin or at the last
							// record.
							if ((Int32)(Main.archiveStruct.DateTime[Main.archiveStruct.DateTime.Length - 1] - Main.archiveStruct.DateTime[0]).TotalSeconds <=
								CHARTAREA_MIN_WIDTH * Main.archiveStruct.Interval) { //Если данных в архиве порядка менее CHARTAREA_MIN_WIDTH точек
								lock (Main.lockChartArchiveParametrs) {
									Main.newXMax = Main.archiveStruct.DateTime[Main.archiveStruct.DateTime.Length - 1];
									Main.newXMin = Main.archiveStruct.DateTime[0];
								}
								xZoomInLimit = 1;
							}
							else if ((Int32)(xMax - xMin).TotalSeconds > CHARTAREA_MIN_WIDTH * Main.archiveStruct.Interval) {
								lock (Main.lockChartArchiveParametrs) {
									Main.newXMax = xMax;
									Main.newXMin = xMin;
								}
								xZoomInLimit = 0;
							} else {
								if (xMin.AddSeconds(CHARTAREA_MIN_WIDTH * Main.archiveStruct.Interval) <=
									Main.archiveStruct.DateTime[Main.archiveStruct.DateTime.Length - 1])
									xMax = xMin.AddSeconds(CHARTAREA_MIN_WIDTH * Main.archiveStruct.Interval);
								else {
									xMax = Main.archiveStruct.DateTime[Main.archiveStruct.DateTime.Length - 1];
									xMin = xMax.Subtract(TimeSpan.FromSeconds(CHARTAREA_MIN_WIDTH * Main.archiveStruct.Interval));
								}
								lock (Main.lockChartArchiveParametrs) {
									Main.newXMax = xMax;
									Main.newXMin = xMin;
								}
								xZoomInLimit = 1;
							}

							// The Y range is kept at 0.1 or more. A narrower frame is widened
							// upward from yMin, or pinned to 0.9 to 1 near the top.
							if (yMax - yMin >= 0.1f)
								yZoomInLimit = 0;
							else {
								if (yMin + 0.1f <= 1) yMax = yMin + 0.1f;
								else { yMax = 1; yMin = 0.9f; }
								yZoomInLimit = 1;
							}
							lock (Main.lockChartArchiveParametrs) {
								Main.newYMax = yMax;
								Main.newYMin = yMin;
							}
							// The new view is published and signalled first, then the old view is
							// pushed onto the history, in the same order as ZoomIn.
							Main.zoomEvent.Set();
							lock (Main.lockZoomHistoryList) Main.zoomHistoryList.Add(zoomHistoryStruct);
							if (xZoomInLimit == 1 && yZoomInLimit == 1) {
								Form1.SelfRef.увеличитьToolStripMenuItem.Enabled = Form1.SelfRef.toolStripButton7.Enabled = false;
							}
							Form1.SelfRef.toolStripButton12.Enabled = Form1.SelfRef.toolStripButton8.Enabled = true;
							Form1.SelfRef.уменьшитьToolStripMenuItem1.Enabled = Form1.SelfRef.исходныйМасштабToolStripMenuItem.Enabled = true;
						}
						// The frame size is cleared whether or not a zoom happened, so the next
						// release without a drag is ignored.
						zoomRectangle.Width = zoomRectangle.Height = 0;
					
					}
			}
		}
	}
}
