/*
 * Builds a tab control out of labels and panels on a parent control. Each Page pairs a TabLabel
 * header with a Panel. PageList creates the pages, tracks the current one, and switches pages by
 * unfocusing the old page before focusing the new one. Headers that do not fit within the first
 * panel's width are hidden, and two arrow buttons shift the visible window one tab at a time.
 * FinishLayout must run after the panels are sized and placed, because the arrow positions and the
 * visible-tab count come from the first panel's location and width.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FD_Util
{
	// 탭 레이블 - 오너 드로우 타입 설정
	class TabLabel : Label
	{
		// 그라데이션 시작 색상
		System.Drawing.Color mStartColor = System.Drawing.Color.Transparent;
		// 그라데이션 마침 색상
		System.Drawing.Color mEndColor = System.Drawing.Color.Transparent;
		// 그라데이션 타입
		TabDrawMode mDrawMode = TabDrawMode.OwnerDrawFixed;

		// 생성자
		public TabLabel()
		{
			AutoSize = false;
			TextAlign = ContentAlignment.MiddleCenter;
		}

		// 레이블 배경 색상
		public System.Drawing.Color FaceColor
		{
			// Sets the end color, which is the color Normal mode fills with.
			set { mEndColor = value; }
			get { return mEndColor; }
		}
		public void GradientColor(System.Drawing.Color startColor, System.Drawing.Color endColor)
		{
			mStartColor = startColor;
			mEndColor = endColor;
		}

		// 그라데이션 타입
		public TabDrawMode DrawMode
		{
			set { mDrawMode = value; }
			get { return mDrawMode; }
		}

		// 그리기 오버라이드
		protected override void OnPaint(PaintEventArgs e)
		{
			int radius = 10;
			Graphics g = e.Graphics;
			Rectangle rc = ClientRectangle;

			// 이미지가 없으면 위쪽 모서리가 둥근 배경 그리기
			if( Image == null) {
				// The outline has its two top corners rounded by quarter arcs in 10-pixel boxes
				// and square bottom corners; a label with an image gets no background here.
				GraphicsPath path = new GraphicsPath();
				int left = rc.X;
				int leftIn = rc.X + radius;
				int rightIn = rc.X + rc.Width - radius;
				int right = rc.X + rc.Width;
				int top = rc.Y;
				int topIn = rc.Y + radius;
				int bottom = rc.Y + rc.Height;

				path.AddLine(leftIn, top, rightIn, top);
				path.AddArc(rightIn, top, radius, radius, 270, 90);
				path.AddLine(right, topIn, right, bottom);
				path.AddLine(right, bottom, left, bottom);
				path.AddLine(left, bottom, left, topIn);
				path.AddArc(left, top, radius, radius, 180, 90);
				path.CloseFigure();

				// Normal mode fills flat with the end color; any other mode fills a top-to-bottom
				// gradient from the start color to the end color.
				if( mDrawMode == TabDrawMode.Normal) {
					SolidBrush br = new SolidBrush(mEndColor);
					g.FillPath(br, path);
					br.Dispose();
				} else {
					LinearGradientBrush br = new LinearGradientBrush(rc, mStartColor, mEndColor, LinearGradientMode.Vertical);
					g.FillPath(br, path);
					br.Dispose();
				}
				path.Dispose();
			}
			// Called last so the text and image land over the filled background.
			base.OnPaint(e);
		}
	}

	// 페이지
	class Page
	{
		// 실제 표시하는 텍스트 버튼 레이블
		TabLabel mLabel;
		// 컨트롤 배치하는 페널
		Panel mPanel;

		// 이미지 가변 멤버
		Image SelTabImage;
		Image UnSelTabImage;

		// 텍스트 색상
		Color SelTextColor = Color.White, UnSelTextColor = Color.Black;

		// 텍스트 버튼 배경 색상
		System.Drawing.Color tabSelStartColor  = System.Drawing.Color.LightBlue;
		System.Drawing.Color tabSelEndColor    = FD_Color.FaceBlueColor;
		System.Drawing.Color tabUnSelStartColor= FD_Color.FaceGrayStartColor;
		System.Drawing.Color tabUnSelEndColor  = FD_Color.FaceGrayColor;

		// 라벨과 패널 생성
		public Page()
		{
			mLabel = new TabLabel();
			// The label starts in the unselected colors, and Focus(true) later switches it to the
			// selected pair.
			Label.GradientColor(tabUnSelStartColor,tabUnSelEndColor);
			mLabel.AutoSize = false;

			mPanel = new Panel();
			mPanel.Visible = false;
		}

		public TabLabel Label
		{
			get { return mLabel; }
		}
		public Panel Panel
		{
			get { return mPanel; }
		}

		// 페이지의 배경 색상 설정
		public void SetBackColor(System.Drawing.Color SelColor, System.Drawing.Color UnSelColor)
		{
			// Only the end colors change, and they take effect on the next Focus call.
			tabSelEndColor = SelColor;
			tabUnSelEndColor = UnSelColor;
		}
		public void SetSelColor(System.Drawing.Color startColor, System.Drawing.Color endColor)
		{
			tabSelStartColor = startColor;
			tabSelEndColor = endColor;
			Label.GradientColor(tabSelStartColor, tabSelEndColor);
		}
		public void SetUnSelColor(System.Drawing.Color startColor, System.Drawing.Color endColor)
		{
			tabUnSelStartColor = startColor;
			tabUnSelEndColor = endColor;
			Label.GradientColor(tabUnSelStartColor, tabUnSelEndColor);
		}

		// 텍스트 버튼인가
		bool IsTextLabel()
		{
			// A page with neither image is a text header colored by gradients; otherwise Focus
			// swaps images.
			return (SelTabImage == null && UnSelTabImage == null);
		}

		// 페이지 선택하면
		public void Focus( bool Enable)
		{
			if(Enable) {
				Label.ForeColor = SelTextColor;
				if(IsTextLabel())
					Label.GradientColor(tabSelStartColor,tabSelEndColor);
				else	Label.Image = SelTabImage;
				Panel.Visible = true;
			} else {
				Label.ForeColor= UnSelTextColor;
				if(IsTextLabel())
					Label.GradientColor(tabUnSelStartColor,tabUnSelEndColor);
				else	Label.Image = UnSelTabImage;
				Panel.Visible = false;
			}
		}

		public void SetImage(Image SelImage, Image UnSelImage)
		{
			SelTabImage = SelImage;
			// The unselected image is shown at once.
			Label.Image = UnSelTabImage = UnSelImage;
		}
	}


	// 페이지 리스트 정의
	class PageList
	{
		// 버튼 좌우 간격
		const int tabInterval = 5;

		// 페이지 보관하는 배열
		System.Collections.ArrayList Pages;

		// 현재 페이지
		Page currPage;

		// 페이지가 배치되는 컨트롤
		Control parent;

		// 페이지 형태
		PageStyle pageStyle;
		public enum PageStyle { Horizontal, UserDefine };

		// 화면에 보여지는 페이지의 시작과 끝 인덱스
		int	mStartShowTab, mEndShowTab;

		// ◀▶ 버튼
		TabLabel btnMovePrev, btnMoveNext;
		bool mIsMouseDown;

		// 텍스트 버튼 배경 색상
		System.Drawing.Color tabSelStartColor  = System.Drawing.Color.LightBlue;
		System.Drawing.Color tabSelEndColor    = FD_Color.FaceBlueColor;
		System.Drawing.Color tabUnSelStartColor= FD_Color.FaceGrayStartColor;
		System.Drawing.Color tabUnSelEndColor  = FD_Color.FaceGrayColor;

		// 생성자
		//	PageList(페이지 개수, 배치되는 컨트롤)
		public PageList(int nSize, Control parent)
		{
			// nSize must be at least one because page 0 becomes current. Labels and panels are
			// added to parent right away, but panels stay hidden until a page gains focus.
			this.parent = parent;
			Pages = new System.Collections.ArrayList(nSize);

			// 지정된 개수에 맞춰 생성해 보관
			for( int i=0; i<nSize; i++) {
				Page o = new Page();
				Pages.Add(o);

				parent.Controls.Add(o.Label);
				parent.Controls.Add(o.Panel);
			}
			currPage = (Page) Pages[0];
		}

		// 전체 페이지 개수
		public int TabCount {
			get { return Pages.Count; }
		}

		// 인덱서 - 정수 인덱스
		public Page this[int i]
		{
			get { return (Page) Pages[i]; }
		}

		// 현재 선택된 탭
		public Page SelectedTab()
		{
			return currPage;
		}

		// 지정된 라벨을 가진 페이지 리턴
		Page Find(object o)
		{
			for( int i=0; i<Pages.Count; i++) {
				Page p = (Page) Pages[i];
				if( o == p.Label)	return p;
			}

			// Reached when the object is not the header label of any page.
			throw new System.IndexOutOfRangeException();
		}

		// 지정된 라벨의 번호 리턴
		public int IndexOf(object o)
		{
			for( int i=0; i<Pages.Count; i++) {
				Page p = (Page) Pages[i];
				if( o == p.Label)	return i;
			}

			throw new System.IndexOutOfRangeException();
		}

		// 현재 선택된 라벨의 인덱스
		public int	SelectedIndex()
		{
			return IndexOf(currPage.Label);
		}

		// 지정된 라벨의 화면으로 변경
		public void	ChangePage(object o)
		{
			// The old page is unfocused first, so its panel is hidden before the new panel is
			// shown.
			currPage.Focus(false);
			currPage = Find(o); 
			currPage.Focus(true);
		}

		// 다음/이전 페이지로 변경
		public void MoveNextPage()
		{
			int curr = SelectedIndex();
			// Wraps around: with four tabs, index 3 becomes 4, which is not below the count, so
			// page 0 is chosen.
			if( ++curr >= TabCount)	curr = 0;

			ChangePage( ((Page) Pages[curr]).Label);
		}
		public void MovePrevPage()
		{
			int curr = SelectedIndex();
			// Wraps from the first page to the last.
			if( --curr < 0)	curr = TabCount-1;

			ChangePage( ((Page) Pages[curr]).Label);
		}

		// 페이지의 형태 설정
		public PageStyle	PageDirection
		{
			get { return pageStyle; }
			set { pageStyle = value; }
		}

		// 보여지는 라벨을 계산해 시작과 끝 인덱스 설정
		void CalcVisibleTab()
		{
			if( Pages.Count <= 0)	return;

			// Headers may use the first panel's width minus 70 pixels, which leaves room for the
			// arrow buttons near its right edge.
			int nMaxWidth = this[0].Panel.Width - 70;
			int nSumWidth = 0;

			for( int i=mStartShowTab; i<Pages.Count; i++) {
				Page o = this[i];

				// Example: a panel 400 wide allows 330. With 100-pixel labels the running sums are
				// 105, 210, 315 and 420, so starting from 0 the end index is 3 and tabs 0 to 2 are
				// shown.
				nSumWidth += tabInterval + o.Label.Width;
				if( nSumWidth > nMaxWidth) {
					// The end index is exclusive: the tab that overflows is the first one hidden.
					mEndShowTab = i;
					return;
				}
			}
			// Every remaining tab fits, so the window reaches the end of the list.
			mEndShowTab = Pages.Count;
		}

		// 보여지는 라벨 위치 구함 - startIndex ~ endIndex
		void ChangeTabLocation()
		{
			int x = 0;

			for( int i=mStartShowTab; i<mEndShowTab; i++) {
				TabLabel t = ((Page) Pages[i]).Label;

				// Only x changes, so each label keeps its own y, and the first visible tab sits at
				// x 0 whatever its index.
				t.Location = new Point(x,t.Location.Y);
				x += tabInterval + t.Width;
				t.Visible = true;
			}
		}

		// 모든 탭 라벨 표시 안함 - 탭 표시에 필요하므로 선 호출
		void DisappearAllTab()
		{
			foreach( Page p in Pages) {
				p.Label.Visible = false;
			}
		}

		// 보여지는 탭의 개수를 계산하고 위치 설정
		void ShowTab()
		{
			// All headers must be hidden first, because ChangeTabLocation only touches tabs inside
			// the window, and tabs scrolled out would otherwise stay visible.
			DisappearAllTab();
			CalcVisibleTab();
			ChangeTabLocation();
		}

		// ◀▶ 버튼 생성하고 탭 배치 - 레이아웃이 끝난 뒤 호출
		public void FinishLayout()
		{
			// The null check on btnMovePrev makes any later call do nothing.
			if( btnMovePrev == null) {
				CreateIndicator();
				ShowTab();
			}
		}


		// ◀▶ 버튼 비트맵 이미지 없이 컨트롤 만들기
		void CreateIndicator()
		{
			Page o = (Page) Pages[0];
			Panel p = o.Panel;
			System.Drawing.Size size = new System.Drawing.Size(30,30);
			int x,y;
			TabLabel l;

			// ◀ 버튼
			Point start = p.Location;
			// The buttons end where the first panel ends: 63 pixels covers two 30-pixel buttons
			// and the 3-pixel gap. They sit just above the panel's top edge.
			x = start.X + p.Size.Width - 63;
			y = p.Location.Y - size.Height;

			l = btnMovePrev = new TabLabel();
			l.Location = new Point(x,y);
			l.Size = size;
			l.GradientColor( tabUnSelStartColor,tabUnSelEndColor);
			// Both buttons share these handlers, which tell them apart by sender.
			l.Paint += new PaintEventHandler(this.BtnArrow_Paint);
			l.MouseUp += new MouseEventHandler(this.BtnArrow_MouseUp);
			l.MouseDown += new MouseEventHandler(this.BtnArrow_MouseDown);
			l.Click += new System.EventHandler(this.BtnArrow_Click);
			l.DoubleClick += new System.EventHandler(this.BtnArrow_Click);
			this.parent.Controls.Add(l);

			// ▶ 버튼
			x += size.Width + 3;
			l = btnMoveNext = new TabLabel();
			l.Location = new Point(x,y);
			l.Size = size;
			l.GradientColor( tabUnSelStartColor,tabUnSelEndColor);
			l.Paint += new PaintEventHandler(this.BtnArrow_Paint);
			l.MouseUp += new MouseEventHandler(this.BtnArrow_MouseUp);
			l.MouseDown += new MouseEventHandler(this.BtnArrow_MouseDown);
			l.Click += new System.EventHandler(this.BtnArrow_Click);
			l.DoubleClick += new System.EventHandler(this.BtnArrow_Click);
			this.parent.Controls.Add(l);
		}

		// ◀▶ 버튼 화살표 그리기
		void BtnArrow_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Point[] pts;

			if( sender == btnMovePrev) {
				// A left-pointing triangle inside the 30-pixel button; the other branch mirrors it
				// to point right.
				pts = new Point[] { new Point(8,15), new Point(20,22), new Point(20,8) };
			} else {
				pts = new Point[] { new Point(20,15), new Point(8,22), new Point(8,8) };
			}
			// One flag serves both buttons, and while it is set the arrow shifts one pixel down
			// and to the right.
			if( mIsMouseDown) {
				pts[0].Offset(1,1);
				pts[1].Offset(1,1);
				pts[2].Offset(1,1);
			}

			Brush br = new SolidBrush(FD_Color.FaceBlueColor);
			e.Graphics.FillPolygon( br, pts);
			br.Dispose();

			// Point is a struct, so nudging these copies outward leaves pts unchanged. The copies
			// form a wider, lighter outline drawn beneath the thin dark edge.
			Point[] pts2 = new Point[]{pts[0],pts[1],pts[2]};

			if( sender == btnMovePrev) {
				pts2[0].Offset(2,0);
				pts2[1].Offset(-1,-1);
				pts2[2].Offset(-1,1);
			} else {
				pts2[0].Offset(-2,0);
				pts2[1].Offset(1,-1);
				pts2[2].Offset(1,1);
			}

			Pen p = new Pen(Color.Blue);
			p.Width = 2;
			p.Color = Color.FromArgb(121,176,239);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			e.Graphics.DrawPolygon( p, pts2);
			p.Width = 1;
			p.Color = Color.FromArgb(41,118,204);
			g.DrawPolygon( p, pts);
			p.Dispose();
		}

		//  ◀▶ 버튼 - 이벤트 핸들러
		void BtnArrow_Click(object sender, EventArgs e)
		{
			// Previous shifts the window left unless it already starts at 0. Next shifts the start
			// right unless the last tab is already inside the window. ShowTab then recomputes the
			// end index.
			if( sender == btnMovePrev) {	if( mStartShowTab == 0)	return;
																	else mStartShowTab--;

			} else {									if( mEndShowTab == Pages.Count)	return;
																	else mStartShowTab++;
			}

			this.ShowTab();
		}
		void BtnArrow_MouseUp(object sender, MouseEventArgs e)
		{
			// Redraws so the arrow returns to its resting position.
			mIsMouseDown = false;
			((Control) sender).Invalidate();
		}
		void BtnArrow_MouseDown(object sender, MouseEventArgs e)
		{
			mIsMouseDown = true;
			((Control) sender).Invalidate();
		}
	}
}
