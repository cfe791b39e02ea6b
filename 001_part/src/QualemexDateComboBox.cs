/*
 * An owner-drawn drop-down-list combo box paints its closed field and list rows. When framed, it
 * also paints its own border and arrow, in a flat style or a classic 3D style. The constructor
 * fixes the row height by style. Opening the list resets the closed-field height and sizes the
 * drop-down for a capped row count. Once the native list is up, it is scrolled and moved so the
 * selected row lies over the closed field. A listChrome object is attached to the moved list and
 * released when the list closes or the handle is destroyed.
 */
using System;
using System.Runtime.InteropServices;
internal sealed class QualemexDateComboBox : System.Windows.Forms.ComboBox {
 /// <summary>
 /// Mirrors the Win32 COMBOBOXINFO layout; Size must hold the struct's byte size before
 /// GetComboBoxInfo is called.
 /// </summary>
 [StructLayout(LayoutKind.Sequential)]
 private struct ComboInfo {
  public int Size;
  public NativeRect Item;
  public NativeRect Button;
  public int ButtonState;
  public IntPtr Combo;
  public IntPtr Edit;
  public IntPtr List;
 }
 [StructLayout(LayoutKind.Sequential)]
 private struct NativeRect {
  public int Left;
  public int Top;
  public int Right;
  public int Bottom;
 }
 [DllImport("user32.dll")]
 private static extern bool GetComboBoxInfo(IntPtr combo,ref ComboInfo info);
 [DllImport("user32.dll")]
 private static extern bool GetWindowRect(IntPtr window,out NativeRect bounds);
 [DllImport("user32.dll")]
 private static extern IntPtr SendMessage(IntPtr window,int message,IntPtr wParam,IntPtr lParam);
 [DllImport("user32.dll")]
 private static extern bool SetWindowPos(IntPtr window,IntPtr after,int x,int y,int width,int height,uint flags);
 /// <summary>
 /// Background for selected list rows in flat style only; classic style uses the system Highlight
 /// color.
 /// </summary>
 internal System.Drawing.Color SelectionColor=System.Drawing.Color.FromArgb(132,194,236);
 private readonly bool framed;
 private readonly bool classicStyle;
 private QualemexListScrollChrome listChrome;
 /// <summary>
 /// Zero or negative means MatchClosedFieldHeight falls back to the style default.
 /// </summary>
 private int closedSelectionHeight;
 internal int ClosedSelectionHeight{get{return closedSelectionHeight;}set{closedSelectionHeight=value;}}
 private bool hideArrow;
 internal bool HideArrow{get{return hideArrow;}set{hideArrow=value;}}
 private bool repaintClosedSelection;
 internal bool RepaintClosedSelection{get{return repaintClosedSelection;}set{repaintClosedSelection=value;}}
 private bool centerClassicList;
 internal bool CenterClassicList{get{return centerClassicList;}set{centerClassicList=value;}}
 /// <summary>
 /// Shared by ItemHeight, the drop-down height and the row offset in PlaceList, so all three agree.
 /// </summary>
 private int ListRowHeight {get {return classicStyle ? 17 : 30;}}
 public QualemexDateComboBox(bool framed=false,bool classicStyle=false)
 {
  this.framed=framed;this.classicStyle=classicStyle;DropDownStyle=System.Windows.Forms.ComboBoxStyle.DropDownList;DrawMode=System.Windows.Forms.DrawMode.OwnerDrawFixed;IntegralHeight=false;ItemHeight=ListRowHeight;
 }
 protected override void OnHandleCreated(EventArgs e) {
  base.OnHandleCreated(e);
  MatchClosedFieldHeight();
 }
 protected override void OnDropDown(EventArgs e) {
  // Example: flat style with 40 items gives min(17,40)*30+2 = 512 pixels; an empty list gives 2,
  // raised to 32. PlaceList is queued with BeginInvoke so it runs after the drop-down message has
  // been processed.
  MatchClosedFieldHeight();DropDownHeight=Math.Max(32,Math.Min(classicStyle ? 8 : 17,Items.Count)*ListRowHeight+2);base.OnDropDown(e);BeginInvoke(new Action(PlaceList));
 }
 private void MatchClosedFieldHeight() {
  // CB_SETITEMHEIGHT with wParam -1 sets the selection field's height, not the rows': 17 classic,
  // 27 framed, otherwise 25.
  SendMessage(Handle,0x153,new IntPtr(-1),new IntPtr(ClosedSelectionHeight>0 ? ClosedSelectionHeight : classicStyle ? 17 : framed ? 27 : 25));
 }
 protected override void OnDrawItem(System.Windows.Forms.DrawItemEventArgs e)
 {
  // ComboBoxEdit marks a draw of the closed field rather than a list row.
  bool closedField=(e.State&System.Windows.Forms.DrawItemState.ComboBoxEdit)!=0,selected=(e.State&System.Windows.Forms.DrawItemState.Selected)!=0;
  System.Drawing.Color background=closedField ? (!Enabled && framed && !classicStyle ? System.Drawing.Color.FromArgb(204,204,204) : System.Drawing.Color.White) : classicStyle ? (selected ? System.Drawing.SystemColors.Highlight : System.Drawing.Color.White) : (selected ? SelectionColor : System.Drawing.Color.FromArgb(229,229,229));
  using(var brush=new System.Drawing.SolidBrush(background))e.Graphics.FillRectangle(brush,e.Bounds);
  // With no selection (index -1) only the background is painted.
  if(e.Index<0)return;
  // Text is inset 7 pixels left and 3 right, except in a closed field with the arrow hidden, where
  // it spans the full width and is centered.
  var bounds=closedField&&HideArrow ? e.Bounds : new System.Drawing.Rectangle(e.Bounds.X+7,e.Bounds.Y,e.Bounds.Width-10,e.Bounds.Height);
  System.Windows.Forms.TextRenderer.DrawText(e.Graphics,GetItemText(Items[e.Index]),Font,bounds,Enabled ? ((classicStyle&&selected&&!closedField) ? System.Drawing.SystemColors.HighlightText : System.Drawing.Color.Black) : System.Drawing.SystemColors.GrayText,System.Windows.Forms.TextFormatFlags.EndEllipsis|System.Windows.Forms.TextFormatFlags.VerticalCenter|System.Windows.Forms.TextFormatFlags.NoPadding|((closedField&&HideArrow) ? System.Windows.Forms.TextFormatFlags.HorizontalCenter : System.Windows.Forms.TextFormatFlags.Default));
 }
 private void PlaceList() {
  // Nothing is moved when the list is closed, nothing is selected, or classic style has centering
  // off.
  if(!DroppedDown||SelectedIndex<0||(classicStyle&&!CenterClassicList))return;
  // Any failed call or missing entry point abandons placement and leaves the list where Windows
  // put it.
  ComboInfo info=new ComboInfo{Size=Marshal.SizeOf(typeof(ComboInfo))};NativeRect combo,list;try{if(!GetComboBoxInfo(Handle,ref info)||!GetWindowRect(Handle,out combo)||!GetWindowRect(info.List,out list))return;}catch(EntryPointNotFoundException){return;}catch(DllNotFoundException){return;}
  // Example: flat, 40 items, SelectedIndex 25 gives visible 17 and first = min(23, 25-8) = 17. The
  // list top is combo.Top-8*30, clamped so the whole list stays in the working area.
  // LB_SETTOPINDEX scrolls to first; classic style stops there. Flags 0x15 keep size and z-order
  // without activating. A new listChrome replaces any earlier one.
  int visible=Math.Min(classicStyle ? 8 : 17,Items.Count),first=Math.Max(0,Math.Min(Items.Count-visible,SelectedIndex-visible/2)),screenTop=Math.Max(System.Windows.Forms.Screen.FromControl(this).WorkingArea.Top,Math.Min(System.Windows.Forms.Screen.FromControl(this).WorkingArea.Bottom-(list.Bottom-list.Top),combo.Top-(SelectedIndex-first)*ListRowHeight));SendMessage(info.List,0x197,new IntPtr(first),IntPtr.Zero);if(classicStyle)return;SetWindowPos(info.List,IntPtr.Zero,list.Left,screenTop,0,0,0x15);ReleaseListChrome();listChrome=new QualemexListScrollChrome(info.List);listChrome.Refresh();
 }
 protected override void WndProc(ref System.Windows.Forms.Message message)
 {
  base.WndProc(ref message);
  // The frame is drawn after base handling so it covers the native output, and only for framed
  // boxes.
  if(!framed||!IsHandleCreated)return;
  // WM_PAINT draws on the window; WM_PRINT and WM_PRINTCLIENT draw into the device context passed
  // in WParam.
  if(message.Msg==0xf)using(var graphics=System.Drawing.Graphics.FromHwnd(Handle))PaintFrame(graphics);
  else if((message.Msg==0x317||message.Msg==0x318)&&message.WParam!=IntPtr.Zero)using(var graphics=System.Drawing.Graphics.FromHdc(message.WParam))PaintFrame(graphics);
 }
 private void PaintFrame(System.Drawing.Graphics graphics)
 {
  // Too small to hold the border and the 27-pixel arrow area, so nothing is drawn.
  var bounds=ClientRectangle;if(bounds.Width<18||bounds.Height<6)return;
  // Disabled flat style fills gray and redraws the text gray instead of drawing a border.
  if(!Enabled&&!classicStyle){using(var brush=new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(204,204,204)))graphics.FillRectangle(brush,bounds);System.Windows.Forms.TextRenderer.DrawText(graphics,Text,Font,new System.Drawing.Rectangle(bounds.X+11,bounds.Y,bounds.Width-39,bounds.Height),System.Drawing.Color.Gray,System.Windows.Forms.TextFormatFlags.EndEllipsis|System.Windows.Forms.TextFormatFlags.VerticalCenter|System.Windows.Forms.TextFormatFlags.NoPadding);}
  else if(classicStyle)System.Windows.Forms.ControlPaint.DrawBorder3D(graphics,bounds,System.Windows.Forms.Border3DStyle.Sunken);
  else System.Windows.Forms.ControlPaint.DrawBorder(graphics,bounds,System.Drawing.Color.FromArgb(151,151,151),2,System.Windows.Forms.ButtonBorderStyle.Solid,System.Drawing.Color.FromArgb(151,151,151),2,System.Windows.Forms.ButtonBorderStyle.Solid,System.Drawing.Color.FromArgb(151,151,151),2,System.Windows.Forms.ButtonBorderStyle.Solid,System.Drawing.Color.FromArgb(151,151,151),2,System.Windows.Forms.ButtonBorderStyle.Solid);
  // Overwrites the field inside the 2-pixel border, stopping 27 pixels short of the right edge to
  // spare the arrow box.
  if(Enabled&&RepaintClosedSelection){
   graphics.FillRectangle(System.Drawing.Brushes.White,bounds.X+2,bounds.Y+2,bounds.Width-29,bounds.Height-4);System.Windows.Forms.TextRenderer.DrawText(graphics,Text,Font,new System.Drawing.Rectangle(bounds.X+9,bounds.Y,bounds.Width-39,bounds.Height),System.Drawing.Color.Black,System.Windows.Forms.TextFormatFlags.EndEllipsis|System.Windows.Forms.TextFormatFlags.VerticalCenter|System.Windows.Forms.TextFormatFlags.NoPadding);
  }
  var center=new System.Drawing.Point(bounds.Width-(classicStyle ? 10 : 16),bounds.Height/2);
  // The flat arrow box spans from 27 to 2 pixels left of the right edge; the classic box is 14
  // wide.
  var arrow=new System.Drawing.Rectangle(bounds.Width-(classicStyle ? 16 : 27),2,classicStyle ? 14 : 25,bounds.Height-4);
  if(classicStyle){
   using(var brush=new System.Drawing.SolidBrush(System.Drawing.SystemColors.Control))graphics.FillRectangle(brush,arrow);
   System.Windows.Forms.ControlPaint.DrawBorder3D(graphics,arrow,System.Windows.Forms.Border3DStyle.Raised);
   graphics.FillPolygon(Enabled ? System.Drawing.Brushes.Black : System.Drawing.Brushes.Gray,new[]{new System.Drawing.Point(center.X-3,center.Y-1),new System.Drawing.Point(center.X+3,center.Y-1),new System.Drawing.Point(center.X,center.Y+2)});
  }
  else
  {
   using(var brush=new System.Drawing.SolidBrush(Enabled ? System.Drawing.Color.White : System.Drawing.Color.FromArgb(204,204,204)))graphics.FillRectangle(brush,arrow);
   // Hiding the arrow leaves an empty box in flat style only; classic style always draws its
   // triangle.
   if(HideArrow)return;
   using(var pen=new System.Drawing.Pen(System.Drawing.Color.FromArgb(112,112,112)))graphics.DrawLines(pen,new[]{new System.Drawing.Point(center.X-5,center.Y-2),new System.Drawing.Point(center.X,center.Y+3),new System.Drawing.Point(center.X+5,center.Y-2)});
  }
 }
 protected override void OnDropDownClosed(EventArgs e) {ReleaseListChrome();base.OnDropDownClosed(e);}
 protected override void OnHandleDestroyed(EventArgs e) {ReleaseListChrome();base.OnHandleDestroyed(e);}
 /// <summary>
 /// Safe to call repeatedly; the null check makes closing and handle destruction release the chrome
 /// at most once.
 /// </summary>
 private void ReleaseListChrome() {if(listChrome==null)return;listChrome.Dispose();listChrome=null;}
}
