/*
 * Paints a flat button: fills BackColor, draws a gray one-pixel border and centred single-line
 * text, and draws a focus rectangle inset two pixels only when focused with focus cues shown.
 */
using System.Windows.Forms;
internal sealed class QuestionNumberButton:Button{
 protected override void OnPaint(PaintEventArgs e){
  e.Graphics.Clear(BackColor);
  ControlPaint.DrawBorder(e.Graphics,ClientRectangle,System.Drawing.Color.Gray,ButtonBorderStyle.Solid);
  TextRenderer.DrawText(e.Graphics,Text,Font,ClientRectangle,ForeColor,TextFormatFlags.HorizontalCenter|TextFormatFlags.SingleLine|TextFormatFlags.VerticalCenter|TextFormatFlags.NoPadding);
  if(Focused&&ShowFocusCues)ControlPaint.DrawFocusRectangle(e.Graphics,System.Drawing.Rectangle.Inflate(ClientRectangle,-2,-2));
 }
}
