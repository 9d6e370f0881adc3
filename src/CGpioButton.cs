/*
 * Draws a 60-by-60 pin tile that shows a GP number and an H or L level. The user can toggle the
 * tile's selection and, for output pins, its level. The mouse-down handler records which
 * horizontal band was pressed, and the click handler acts on that recorded band rather than on the
 * click position. Level and selection changes repaint the tile, while the input/output flag only
 * gates level toggling and the hand cursor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FD_Util {
	internal class CGpioButton : System.Windows.Forms.Label
	{
		private enum CMousePos:int {
			UnknownPos = 0,
			SelPos = 1,
			LHPos = 2
		};

		/// <summary>
		/// Written by MouseDown and read by Click; it starts as UnknownPos, so a click with no
		/// earlier press does nothing.
		/// </summary>
		CMousePos mMousePos;

		/// <summary>
		/// The press is sorted by y: above 13 is the selection band, over 32 is the level band, and
		/// the band between does nothing on click.
		/// </summary>
		private void Full_MouseDown( System.Object sender, MouseEventArgs e) {
			int y = e.Location.Y;

			if( y < 13)		mMousePos = CMousePos.SelPos;
			else if( y > 32)	mMousePos = CMousePos.LHPos;
			else				mMousePos = CMousePos.UnknownPos;
		}

		private void Full_MouseMove( System.Object sender, System.Windows.Forms.MouseEventArgs e) {
			int y = e.Location.Y;

			// The hand cursor appears only over bands a click will act on, and the level band
			// counts only while the pin is an output.
			if( y < 13) {
				Cursor = Cursors.Hand;
			} else if( y>32 && IsGpOut()) {
				Cursor = Cursors.Hand;
			} else {
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Also wired to DoubleClick, so each click of a fast pair still toggles.
		/// </summary>
		private void Full_Click( System.Object sender, System.EventArgs e) {
			switch( mMousePos) {
			case CMousePos.SelPos:	Selected = !Selected;
									this.Refresh();
									break;

			// Input pins ignore clicks in the level band.
			case CMousePos.LHPos:	if( IsGpOut() == false)	break;

									if( IsHigh())	SetLow();
									else			SetHigh();
									break;
			}
		}


		bool mIsHigh;
		bool mIsGpOut;
		bool mIsSel;
		int mNumber;

		/// <summary>
		/// The image is stretched over the whole client area, then the label and the level letter
		/// are drawn at fixed offsets on top of it.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
				Brush br = new SolidBrush(Color.FromArgb(0,102,255));
				Graphics g = e.Graphics;
				Font font = Font;
				g.DrawImage( Image, ClientRectangle);

				PointF pt = new PointF(12,13);
				g.DrawString( "GP" + Number.ToString(), font, br, pt);
				br.Dispose();

				pt.X = 25; pt.Y = 35;
				if( IsHigh()) g.DrawString( "H", font, Brushes.Red, pt);
				else	g.DrawString( "L", font, Brushes.Yellow, pt);
		}

		/// <summary>
		/// Returns early when the level is already low, so repeated calls do not repaint.
		/// </summary>
		public void SetLow() {
			if( mIsHigh == false)	return;
			mIsHigh = false;
			Refresh();
		}

		public void SetHigh() {
			if( mIsHigh == true)	return;
			mIsHigh = true;
			Refresh();
		}

		public bool IsHigh() {
			return mIsHigh;
		}

		public CGpioButton() {
			Size = new Size( 60, 60 );
			BackColor = Color.Transparent;
			Image = FD_Util.Properties.Resources.button_d;

			MouseDown += new MouseEventHandler(this.Full_MouseDown);
			MouseMove += new MouseEventHandler(this.Full_MouseMove);
			Click += new System.EventHandler(this.Full_Click);
			DoubleClick += new System.EventHandler(this.Full_Click);
		}

		public bool IsGpOut() {
			return mIsGpOut;
		}

		/// <summary>
		/// Changing direction does not repaint; it only affects later clicks and the cursor.
		/// </summary>
		public void SetGpIn() {
			mIsGpOut = false;
		}

		public void SetGpOut() {
			mIsGpOut = true;
		}

		public bool Selected {
			get { return mIsSel; }
			// Swaps the background between the selected and deselected images; the click handler
			// calls Refresh after setting this.
			set { mIsSel = value;

			Image = (value == true ? FD_Util.Properties.Resources.button_n : FD_Util.Properties.Resources.button_d);
			}
		}

		public int Number {
			get { return mNumber; }
			set { mNumber = value; }
		}

		byte mPinId;
		public byte PinId {
			get { return mPinId; }
			set { mPinId = value; }
		}
	}
}
