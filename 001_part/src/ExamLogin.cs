/*
 * Starts the program: sets native-window DPI handling, enables visual styles, stops if
 * ClientUpdate.AllowLaunch refuses, then runs the environment check and opens PracticeHub only
 * when that dialog returns OK. ExamLabel paints its text on one line, vertically centred, and
 * centres it horizontally only for MiddleCenter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
internal class ExamLabel:Label{protected override void OnPaint(PaintEventArgs e){var flags=TextFormatFlags.SingleLine|TextFormatFlags.VerticalCenter|TextFormatFlags.NoPadding;if(TextAlign==ContentAlignment.MiddleCenter)flags|=TextFormatFlags.HorizontalCenter;TextRenderer.DrawText(e.Graphics,Text,Font,ClientRectangle,ForeColor,flags);}}

internal static class ExamLogin{
 internal static void RunPages(){using(var hub=new PracticeHub())hub.ShowDialog();}
 [System.STAThread]static void Main(){
  PracticeHub.EnterNativeWindowDpi();
  Application.EnableVisualStyles();Application.SetCompatibleTextRenderingDefault(false);
  if(!ClientUpdate.AllowLaunch())return;
  using(var check=new EnvironmentCheckWindow()){
   check.StartPosition=FormStartPosition.CenterScreen;
   if(check.ShowDialog()!=DialogResult.OK)return;
  }
  RunPages();
 }
}
