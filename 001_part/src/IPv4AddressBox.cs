/*
 * Provides an IPv4 address entry and a flat custom-drawn vertical scrollbar. IPv4AddressBox hosts
 * the native address window when common-control registration succeeds, and an inner TextBox
 * otherwise, and exposes both as a dotted string through Text. QualemexScrollPanel and
 * QualemexListScrollChrome pass selected window messages to QualemexScrollChrome.Draw after
 * default processing. Draw paints a track and thumb over the non-client scrollbar area, and for
 * lists it also draws a gray frame.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
internal sealed class IPv4AddressBox:Control{
 const int ClearAddress=0x464,SetAddress=0x465,GetAddress=0x466;
 [DllImport("comctl32.dll")]static extern bool InitCommonControlsEx(ref CommonControls common);
 [DllImport("user32.dll",EntryPoint="SendMessageW")]static extern IntPtr Send(IntPtr window,int message,IntPtr wParam,IntPtr lParam);
 [DllImport("user32.dll",EntryPoint="SendMessageW")]static extern IntPtr ReadAddress(IntPtr window,int message,IntPtr wParam,out int address);
 /// <summary>
 /// The window class is swapped only when Native holds, so the handle becomes the native address
 /// control; otherwise a plain Control window hosts the TextBox.
 /// </summary>
 protected override CreateParams CreateParams{get{var parameters=base.CreateParams;if(Native)parameters.ClassName="SysIPAddress32";return parameters;}}
 /// <summary>
 /// Registered once, before any box exists. Where the common controls are unavailable (Mono), a plain
 /// text entry of the dotted address stands in.
 /// </summary>
 static readonly bool Native=Register();
 static bool Register(){var common=new CommonControls{size=8,classes=0x800};try{InitCommonControlsEx(ref common);return true;}catch(DllNotFoundException){return false;}catch(EntryPointNotFoundException){return false;}}
 readonly TextBox entry;
 string initial="";
 /// <summary>
 /// UserPaint is off so the native window draws itself; in the fallback a docked TextBox fills the
 /// control.
 /// </summary>
 public IPv4AddressBox(){SetStyle(ControlStyles.UserPaint,false);TabStop=true;if(!Native){entry=new TextBox{Dock=DockStyle.Fill};Controls.Add(entry);}}
 protected override void OnHandleCreated(EventArgs e){base.OnHandleCreated(e);Text=initial;}
 /// <summary>
 /// During handle recreation the current address is saved into initial, so OnHandleCreated writes
 /// it back into the new window.
 /// </summary>
 protected override void OnHandleDestroyed(EventArgs e){if(RecreatingHandle)initial=Text;base.OnHandleDestroyed(e);}
 public override string Text{get{if(entry!=null){var typed=entry.Text.Trim();var parts=typed.Split('.');return typed.Length==0?"":parts.Length==4&&parts.All(p=>byte.TryParse(p,out _))?string.Join(".",parts.Select(p=>byte.Parse(p).ToString())):"…";}if(!IsHandleCreated)return initial;int packed;int result=ReadAddress(Handle,GetAddress,IntPtr.Zero,out packed).ToInt32();return result==0?"":result==4?string.Join(".",new[]{24,16,8,0}.Select(shift=>((packed>>shift)&255).ToString())):"…";}set{initial=value??"";if(entry!=null){entry.Text=initial;return;}if(!IsHandleCreated)return;if(initial.Length==0){Send(Handle,ClearAddress,IntPtr.Zero,IntPtr.Zero);return;}var parts=initial.Split('.');if(parts.Length!=4||parts.Any(p=>!byte.TryParse(p,out _)))return;int packed=parts.Aggregate(0,(v,p)=>(v<<8)|byte.Parse(p));Send(Handle,SetAddress,IntPtr.Zero,new IntPtr(packed));}}
 struct CommonControls{public int size,classes;}
}
internal sealed class QualemexScrollPanel:Panel{
 public QualemexScrollPanel(){AutoScroll=true;}
 /// <summary>
 /// Drawing after base.WndProc lets the custom bar cover whatever default processing just painted;
 /// the thumb is 11 pixels wide on the panel's BackColor.
 /// </summary>
 protected override void WndProc(ref Message message){base.WndProc(ref message);if(QualemexScrollChrome.RepaintsScroll(message.Msg))QualemexScrollChrome.Draw(Handle,message,BackColor,11,false);}
}
internal sealed class QualemexListScrollChrome:NativeWindow,IDisposable{
 public QualemexListScrollChrome(IntPtr handle){AssignHandle(handle);}
 public void Refresh(){QualemexScrollChrome.Draw(Handle,default(Message),System.Drawing.Color.FromArgb(0xe5,0xe5,0xe5),3,true);}
 protected override void WndProc(ref Message message){base.WndProc(ref message);if(QualemexScrollChrome.RepaintsScroll(message.Msg))QualemexScrollChrome.Draw(Handle,message,System.Drawing.Color.FromArgb(0xe5,0xe5,0xe5),3,true);}
 public void Dispose(){if(Handle!=IntPtr.Zero)ReleaseHandle();}
}
internal static class QualemexScrollChrome{
 [StructLayout(LayoutKind.Sequential)]struct NativeRectangle{public int Left,Top,Right,Bottom;}
 [StructLayout(LayoutKind.Sequential)]struct ScrollBarInfo{public int Size;public NativeRectangle Bounds;public int ArrowSize,ThumbTop,ThumbBottom,Reserved;[MarshalAs(UnmanagedType.ByValArray,SizeConst=6)]public uint[] State;}
 [DllImport("user32.dll")]static extern bool GetWindowRect(IntPtr window,out NativeRectangle bounds);
 [DllImport("user32.dll")]static extern bool GetScrollBarInfo(IntPtr window,int objectId,ref ScrollBarInfo info);
 [DllImport("user32.dll")]static extern IntPtr GetWindowDC(IntPtr window);[DllImport("user32.dll")]static extern int ReleaseDC(IntPtr window,IntPtr dc);
 [DllImport("dwmapi.dll")]static extern int DwmSetWindowAttribute(IntPtr window,int attribute,ref int value,int bytes);
 static readonly System.Drawing.Color ThumbColor=System.Drawing.Color.FromArgb(0x8a,0x8a,0x8a);
 const int DwmColourBorder=34;
 internal static void MatchWindowBorder(IntPtr window){var colour=0xCDCDCD;try{DwmSetWindowAttribute(window,DwmColourBorder,ref colour,4);}catch(DllNotFoundException){}catch(EntryPointNotFoundException){}}
 internal static bool RepaintsScroll(int message)=>message==0x0f||message==0x85||message==0x115||message==0x20a||message==0x197||message==Print;
 const int Print=0x317,VerticalScrollObject=-5;
 /// <summary>
 /// Static, so one failed native call turns off the chrome for every window for the rest of the
 /// process.
 /// </summary>
 static bool unavailable;
 internal static void Draw(IntPtr window,Message message,System.Drawing.Color track,int width,bool list){
  if(window==IntPtr.Zero||unavailable)return;
  var info=new ScrollBarInfo{Size=Marshal.SizeOf(typeof(ScrollBarInfo)),State=new uint[6]};
  NativeRectangle bounds;
  // Where user32 lacks these calls (Mono), the native chrome is skipped from then on.
  try{if(!GetWindowRect(window,out bounds))return;}catch(EntryPointNotFoundException){unavailable=true;return;}catch(DllNotFoundException){unavailable=true;return;}
  // The list variant continues without a usable scrollbar so it can still draw its frame.
  bool scrollable=GetScrollBarInfo(window,VerticalScrollObject,ref info)&&(info.State[0]&0x8000)==0;
  if(!scrollable&&!list)return;
  // For a print message the DC arrives in WParam and belongs to the sender, so finally releases
  // only a DC fetched here.
  bool printing=message.Msg==Print;var dc=printing?message.WParam:GetWindowDC(window);
  if(dc==IntPtr.Zero)return;try{using(var graphics=System.Drawing.Graphics.FromHdc(dc)){
   if(list)using(var pen=new System.Drawing.Pen(System.Drawing.Color.FromArgb(205,205,205)))graphics.DrawRectangle(pen,0,0,bounds.Right-bounds.Left-1,bounds.Bottom-bounds.Top-1);
   if(!scrollable)return;
   // Scrollbar bounds come in screen coordinates; subtracting the window rectangle makes them
   // relative to the window DC.
   var rail=System.Drawing.Rectangle.FromLTRB(info.Bounds.Left-bounds.Left,info.Bounds.Top-bounds.Top,info.Bounds.Right-bounds.Left,info.Bounds.Bottom-bounds.Top);
   int available=rail.Height-info.ArrowSize*2;
   if(rail.Width<=0||available<=0)return;
   // Thumb pixels are rescaled from the track between the arrows to the full rail, since the
   // arrows are painted over. Example: a rail 200 high with ArrowSize 17 gives available 166;
   // ThumbTop 17 and ThumbBottom 100 give height max(width, 83*200/166) = 100 and top 0.
   int thumbHeight=Math.Min(rail.Height,Math.Max(width,(info.ThumbBottom-info.ThumbTop)*rail.Height/available));
   int thumbTop=Math.Max(0,Math.Min(rail.Height-thumbHeight,(info.ThumbTop-info.ArrowSize)*rail.Height/available));
   using(var background=new System.Drawing.SolidBrush(track))using(var bar=new System.Drawing.SolidBrush(ThumbColor)){graphics.FillRectangle(background,rail);graphics.FillRectangle(bar,rail.Right-Math.Min(width,rail.Width),rail.Top+thumbTop,Math.Min(width,rail.Width),thumbHeight);}
   }}finally{if(!printing)ReleaseDC(window,dc);}
 }
}
