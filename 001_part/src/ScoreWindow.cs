/*
 * Builds the results window shown after submission. A header shows the account, the paper title,
 * the time remaining and the summed score. Below it, one tab per distinct subject lists every
 * scoring step of that subject's questions, with the tab's earned/possible totals. A finish button
 * closes the window and also serves as the Cancel button. A single layout delegate positions
 * everything and runs again on each resize.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
internal class ScoreWindow:ExamWindow{
 public ScoreWindow(string account,PracticePaper selectedPaper,MarkItem[][] marks,TimeSpan remaining){
  Text="交卷完成 · 成绩明细";ClientSize=new Size(920,580);MinimumSize=new Size(740,510);BackColor=Canvas;
  var header=new Panel{BackColor=Surface,AccessibleName="成绩概览"};Controls.Add(header);
  header.Controls.Add(new Panel{Dock=DockStyle.Left,Width=6,BackColor=Gold});
  Caption(header,"交卷成功",24,10,142,37,25,Navy);
  Caption(header,selectedPaper.Title,173,10,300,37,14,Muted);
  var questions=selectedPaper.Questions;
  // A negative remaining time is shown as 00:00:00.
  string remainingTime=(remaining>TimeSpan.Zero?remaining:TimeSpan.Zero).ToString("hh\\:mm\\:ss");
  Caption(header,"练习账号  "+account,25,49,420,20,14,Ink);
  Caption(header,"交卷时剩余  "+remainingTime,25,71,420,20,14,Muted);
  int total=marks.SelectMany(m=>m).Sum(s=>s.earned);
  var scoreLabel=Caption(header,selectedPaper.IsImported?"自动判分":"练习成绩",0,13,168,22,14,Muted);
  var score=Caption(header,total+" / "+selectedPaper.Total+" 分",0,37,168,43,28,Navy);
  var tabs=new TabControl{Multiline=true,Font=new Font("Microsoft YaHei",13f,GraphicsUnit.Pixel),AccessibleName="分科成绩明细"};
  Controls.Add(tabs);
  var finish=ActionButton(this,"完成",Rectangle.Empty,Gold,15,Close,Ink);
  CancelButton=finish;
  foreach(string subject in questions.Select(q=>q.subject).Distinct()){
   var page=new TabPage(subject);tabs.TabPages.Add(page);
   var list=new ListView{Dock=DockStyle.Fill,View=View.Details,FullRowSelect=true,GridLines=true,BackColor=White,ForeColor=Ink,ShowItemToolTips=true,AccessibleName=subject+"评分明细"};
   page.Controls.Add(list);list.Columns.Add("题号",56);list.Columns.Add("模块",104);list.Columns.Add("评分点",310);list.Columns.Add("得分",72);list.Columns.Add("判定",304);
   // The width left after the scrollbar and the fixed number, module and score columns is split
   // 3:2 between step and verdict. For example, a client width of 900 with a 17-pixel scrollbar
   // leaves 651, giving 390 and 261.
   list.ClientSizeChanged+=delegate{int width=list.ClientSize.Width-SystemInformation.VerticalScrollBarWidth-list.Columns[0].Width-list.Columns[1].Width-list.Columns[3].Width;if(width>0){list.Columns[2].Width=width*3/5;list.Columns[4].Width=width-list.Columns[2].Width;}};
   int earned=0,possible=0;
   // marks[i] must belong to questions[i]; the lists are parallel.
   for(int i=0;i<questions.Length;i++)if(questions[i].subject==subject)foreach(var s in marks[i]){earned+=s.earned;possible+=s.possible;
   // Choice questions show the question title instead of the step label. A step worth nothing
   // shows a dash with its note, and a full-mark step shows 通过 instead of the note.
   var item=new ListViewItem(new[]{(i+1).ToString(),questions[i].module,questions[i].type=="choice"?questions[i].title:s.label,s.possible==0?"—":s.earned+" / "+s.possible,s.possible==0?s.note:(s.earned==s.possible?"通过":s.note)});
   item.ToolTipText=item.SubItems[2].Text+"\n"+item.SubItems[4].Text;
   if(s.earned<s.possible)item.ForeColor=Color.Maroon;if(list.Items.Count%2!=0)item.BackColor=Surface;list.Items.Add(item);}
   page.Text=subject+" "+earned+"/"+possible;
  }
  Action layout=delegate{int width=ClientSize.Width,height=ClientSize.Height;header.Bounds=new Rectangle(16,16,width-32,100);scoreLabel.Left=score.Left=header.Width-188;tabs.Bounds=new Rectangle(16,130,width-32,height-192);finish.Bounds=new Rectangle(width-128,height-48,112,34);};
  Resize+=delegate{layout();};layout();
 }
}
