/*
 * Runs one timed practice attempt as a form. It builds an answer card grouped by section and shows
 * each question as choice options or as a practical task. For a practical task it prepares a
 * folder under a temporary session directory, then opens an external tool or a built-in simulated
 * dialog. Work is detected by RefreshSavedAnswers re-reading those folders when the window is
 * activated, a task prompt closes, a tracked browser exits, or the paper is handed in; that fills
 * the shared answers array. Submit confirms with a code, writes the paper and answers into the
 * session folder, and grades on a background task. It then uploads or records the result and
 * closes. On close it stops the database helper, closes tracked browsers and deletes the session
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

/// <summary>
/// Holds all state of one attempt; questions, answers, flags, numbers, touched, usePython and
/// questionCaptions are parallel arrays indexed by the question's position n in the paper.
/// </summary>
class PracticeWindow:ExamWindow
{
 /// <summary>
 /// CardColumns is also reused as a 10-pixel spacing in the layout code (field padding, tool strip
 /// size, card height, right margin), so changing it moves those too.
 /// </summary>
 const int CardColumns=10;
 /// <summary>
 /// Each number cell takes 27 pixels (a 23-pixel button plus 2-pixel margins on both sides), so 10
 /// columns give a 270-pixel section width, also used as the widest combo box.
 /// </summary>
 const int CardContentWidth=27*CardColumns;
 const int QuestionHeaderHeight=42;
 /// <summary>
 /// Shape of the single JSON line the database helper prints when it starts; a positive port means
 /// ready, otherwise error carries the message to show.
 /// </summary>
 sealed class ConnectionInfo
 {
  public int port{get;set;}
  public string password{get;set;}
  public string error{get;set;}
 }
 /// <summary>
 /// dbHost and connection are set together by StartDatabase and cleared together by StopDatabase,
 /// but only once the process has really exited.
 /// </summary>
 Process dbHost;
 ConnectionInfo connection;
 /// <summary>
 /// At most one browser process is tracked per question; entries are disposed and removed when the
 /// timer finds them exited, on reset, or when the window closes.
 /// </summary>
 readonly Dictionary<int,Process>practiceBrowsers=new Dictionary<int,Process>();
 /// <summary>
 /// Fingerprint from ImportedFileState, taken the first time a sourceFiles question is prepared;
 /// RefreshSavedAnswers treats any later difference as an answer.
 /// </summary>
 readonly Dictionary<int,string>importedInitialStates=new Dictionary<int,string>();
 /// <summary>
 /// session is unique per window through a new GUID, so two attempts never share question folders;
 /// it is deleted in FormClosed.
 /// </summary>
 readonly string root=AppDomain.CurrentDomain.BaseDirectory,session=Path.Combine(Path.GetTempPath(),"exam-"+Guid.NewGuid().ToString("N"));
 /// <summary>
 /// 8&lt;&lt;20 is 8,388,608 characters; the same figure also caps the bookmarks file length in
 /// ReadBookmarkEntries.
 /// </summary>
 readonly JavaScriptSerializer json=new JavaScriptSerializer{MaxJsonLength=8<<20};
 readonly PracticePaper selectedPaper;readonly ScorerModule scorer;
 readonly Question[]questions;readonly string[][]answers;readonly bool[]flags;
 readonly Button[]numbers;
 readonly string[]questionCaptions;
 readonly static Color CardBlue=Color.FromArgb(0,113,197);
 readonly static Color CardHeader=Color.FromArgb(80,160,255);
 readonly static Color CardSurface=Color.FromArgb(235,243,255);
 readonly Panel body=new Panel(),footer=new Panel();readonly FlowLayoutPanel taskTools=new FlowLayoutPanel{WrapContents=false},fieldList=new FlowLayoutPanel(),card=new FlowLayoutPanel();
 readonly Label title,summary,clock;
 readonly Button prev,next,mark,submit;
 readonly Stopwatch elapsed=new Stopwatch();
 readonly System.Windows.Forms.Timer timer=new System.Windows.Forms.Timer();
 readonly string account;
 /// <summary>
 /// modal blocks the timer's automatic hand-in and re-entry into Submit while a dialog or
 /// confirmation is open; grading also blocks navigation and closing.
 /// </summary>
 int index;bool submitted,grading,modal;
 /// <summary>
 /// finalMarks stays null until grading succeeds and also when an online upload returns null, in
 /// which case no result window is shown.
 /// </summary>
 MarkItem[][]finalMarks;TimeSpan finalRemaining;
 /// <summary>
 /// touched is set the first time a question's folder is prepared; untouched questions are skipped
 /// by RefreshSavedAnswers, so their answers stay empty.
 /// </summary>
 readonly bool[]touched;
 readonly bool[]usePython;
 TaskPromptWindow taskPrompt;
 bool paperHiddenForExternalTask;
 /// <summary>
 /// Last bounds of an expanded task prompt, kept so the next prompt reopens at the same place.
 /// </summary>
 Rectangle?taskPromptPlacement;
 /// <summary>
 /// Keys for a question start with its folder path plus "/", which lets ResetTask drop only that
 /// question's saved simulated settings.
 /// </summary>
 readonly Dictionary<string,string>practiceSettings=new Dictionary<string,string>();
 /// <summary>
 /// SettingsWindow reads this list at index n-50, so entry 0 belongs to the question at paper
 /// position 50, entry 1 to position 51, and so on.
 /// </summary>
 readonly string[]settingNames=new[]{"文件夹选项","显示设置","任务计划程序","打印首选项","电源选项","Internet 协议版本 4 属性","DNS 记录","DHCP 地址池","静态路由","写邮件","添加收藏"};
 /// <summary>
 /// Closing standard input is the shutdown signal for the helper; it is given 15 seconds to save
 /// before an IOException reports that it is still busy.
 /// </summary>
 void StopDatabase()
 {
  if(dbHost==null)return;
  try
  {
   if(!dbHost.HasExited)
   {
    dbHost.StandardInput.Close();
    if(!dbHost.WaitForExit(15000))throw new IOException("练习库仍在保存，请稍后重试。");
   }
  }
  finally
  {
   // The fields are cleared only after the process has exited, so a helper still saving stays
   // tracked and a later call can wait for it again.
   if(dbHost.HasExited)
   {
    dbHost.Dispose();dbHost=null;connection=null;
   }
  }
 }
 /// <summary>
 /// Reuses a running helper that already reported a connection, whatever n it was started for;
 /// otherwise it discards any stale one and launches the bundled Python runtime with the question
 /// folder.
 /// </summary>
 void StartDatabase(int n)
 {
  if(dbHost!=null&&!dbHost.HasExited&&connection!=null)return;
  StopDatabase();
  var info=new ProcessStartInfo(Path.Combine(root,"runtime","python.exe"),"-B \""+Path.Combine(root,"mysql_exam.py")+"\" \""+Folder(n)+"\"")
  {WorkingDirectory=root,UseShellExecute=false,CreateNoWindow=true,
   RedirectStandardInput=true,RedirectStandardOutput=true,
   StandardOutputEncoding=Encoding.UTF8};
  dbHost=Process.Start(info);
  // The first output line is read asynchronously so the wait below can time out instead of
  // blocking the UI thread forever.
  var readyTask=dbHost.StandardOutput.ReadLineAsync();
  try
  {
   if(!readyTask.Wait(70000))throw new IOException("等待 MySQL 就绪超时。");
   // A closed stream gives null, which becomes "{}" and so port 0; a line such as
   // {"port":0,"error":"x"} throws IOException with message "x".
   var ready=json.Deserialize<ConnectionInfo>(readyTask.Result??"{}");
   if(ready==null||ready.port<=0)throw new IOException(ready==null?"MySQL 启动失败":(ready.error??"MySQL 启动失败"));
   connection=ready;
  }
  catch
  {
   StopDatabase();
   throw;
  }
 }
 /// <summary>
 /// The wait cursor covers only the helper startup; connection is non-null afterwards because
 /// StartDatabase throws on every failed path.
 /// </summary>
 void OpenDatabase(int n)
 {
  Cursor=Cursors.WaitCursor;
  try{StartDatabase(n);}
  finally{Cursor=Cursors.Default;}
  ShowTaskPrompt(n,"请从 Windows 开始菜单自行打开 Navicat 16 for MySQL，选择“连接 → MySQL”。\r\n"+
   "主机  127.0.0.1    端口  "+connection.port+"\r\n"+
   "用户名  candidate    密码  "+connection.password+"\r\n"+
   "连接后打开 practice 库。写好各条查询后，选择“文件 → 另存为外部文件…”，以 UTF-8 分别保存为试题文件夹中的 tj11.sql 和 tj12.sql。");
 }
 /// <summary>
 /// The browser profile lives inside the question folder, so it is renamed away by ResetTask and
 /// removed with the session.
 /// </summary>
 string BookmarkProfile(int n)
 {return Path.Combine(Folder(n),"EdgeProfile");}
 /// <summary>
 /// Builds the local site the bookmark task points at: wz2026 papers and one fixed site/page pair
 /// copy the bundled site and its images, overwriting old copies; any other exercise gets three
 /// generated pages.
 /// </summary>
 void PrepareBookmarkPages(int n)
 {
  var exercise=questions[n].bookmark;
  if(questions[n].wz2026||exercise.page=="美食文化"&&exercise.site=="校园生活站")
  {
   var source=Path.Combine(root,"wuhan-site");var folder=Folder(n);
   Directory.CreateDirectory(Path.Combine(folder,"img"));
   foreach(var file in new[]{"index.html","1.html","2.html","detail.html"})
    File.Copy(Path.Combine(source,file),Path.Combine(folder,file),true);
   foreach(var image in Directory.GetFiles(Path.Combine(source,"img"),"*.jpg"))
    File.Copy(image,Path.Combine(folder,"img",Path.GetFileName(image)),true);
   return;
  }
  // Site and page names are HTML-encoded before being placed in the markup, and the encoded page
  // name is inserted directly into the nav link.
  var site=WebUtility.HtmlEncode(exercise.site);
  var page=WebUtility.HtmlEncode(exercise.page);
  // CSS braces are doubled because the template passes through string.Format; {0} fills the title
  // and h1, {1} the h2 and {2} the paragraph.
  var html="<!doctype html><html lang='zh-CN'><meta charset='utf-8'><meta name='viewport' content='width=device-width,initial-scale=1'>"+
   "<title>{0}</title><style>body{{margin:0;background:white;color:black;font:16px Arial,sans-serif}}"+
   "header,footer{{background:black;color:white;text-align:center;padding:20px}}"+
   "nav{{text-align:center;background:gray;padding:10px}} nav a{{color:white;padding:10px 20px;text-decoration:none}}"+
   "nav a:hover,nav a:focus{{background:white;color:black}}</style><header><h1>{0}</h1></header>"+
   "<nav><a href='index.html'>首页</a><a href='detail.html'>"+page+"</a><a href='about.html'>关于站点</a></nav>"+
   "<main><h2>{1}</h2><p>{2}</p></main></html>";
  // Each row lists file name, title, heading and paragraph text; detail.html is titled with the
  // page name so the bookmark's default name matches it.
  foreach(var pair in new[]{new[]{"index.html",site,"站点首页","从上方导航打开栏目。"},
   new[]{"detail.html",page,page,"本页提供"+page+"的练习资料。"},
   new[]{"about.html","关于站点","关于站点","这是计算机技能高考客户端内置的本地练习网站。"}})
    File.WriteAllText(Path.Combine(Folder(n),pair[0]),string.Format(html,pair[1],pair[2],pair[3]),new UTF8Encoding(false));
 }
 /// <summary>
 /// The separate user-data folder makes the browser keep its Bookmarks file under
 /// BookmarkProfile(n)/Default, where ReadBookmarkEntries looks for it.
 /// </summary>
 void OpenBookmarkExercise(int n)
 {
  var edge=ExamApps.Edge;
  if(edge==null)throw new IOException("找不到 Microsoft Edge。");
  var profile=BookmarkProfile(n);
  var uri=new Uri(Path.Combine(Folder(n),"index.html")).AbsoluteUri;
  var started=Process.Start(edge,"--user-data-dir=\""+profile+"\" --profile-directory=Default "+
   "--no-first-run --no-default-browser-check --disable-sync --disable-background-mode "+
   "--new-window \""+uri+"\"");
  TrackPracticeBrowser(n,started);
  ShowTaskPrompt(n,"使用这个 Edge 窗口的收藏功能。完成后关闭该窗口，再返回试卷。");
 }
 /// <summary>
 /// Process.Start can return null, which is ignored; if a live browser is already tracked for n,
 /// the new handle is disposed and the old one kept, while an exited one is replaced.
 /// </summary>
 void TrackPracticeBrowser(int n,Process started)
 {
  if(started==null)return;
  Process previous;
  if(practiceBrowsers.TryGetValue(n,out previous))
  {
   if(!previous.HasExited){started.Dispose();return;}
   ForgetPracticeBrowser(n);
  }
  practiceBrowsers.Add(n,started);
 }
 /// <summary>
 /// Returns true when nothing is tracked or the browser exits within 1.2 seconds after its main
 /// window is asked to close; false leaves the entry tracked.
 /// </summary>
 bool ClosePracticeBrowser(int n)
 {
  Process started;
  if(!practiceBrowsers.TryGetValue(n,out started))return true;
  if(!started.HasExited)
  {
   started.CloseMainWindow();
   if(!started.WaitForExit(1200))return false;
  }
  ForgetPracticeBrowser(n);return true;
 }
 /// <summary>
 /// Assumes n is present; callers check with TryGetValue or take keys from the dictionary first.
 /// </summary>
 void ForgetPracticeBrowser(int n)
 {
  practiceBrowsers[n].Dispose();practiceBrowsers.Remove(n);
 }
 /// <summary>
 /// Minimal mirror of the browser's bookmarks JSON: named roots holding folder and url nodes with
 /// children.
 /// </summary>
 sealed class BrowserBookmarks{public Dictionary<string,BookmarkNode>roots{get;set;}}
 sealed class BookmarkNode
 {
  public string name,url,type;public BookmarkNode[]children;
 }
 /// <summary>
 /// For non-wz2026 questions returns the best bookmark candidate; otherwise slot 0 holds the
 /// bookmark check, slot 1 the saved-page check and slot 2 the saved-image check, each set to "已保存"
 /// when met.
 /// </summary>
 string[]ReadBookmarkAnswer(int n)
 {
  if(!questions[n].wz2026)return ReadBookmarkEntries(n,false);
  var entries=ReadBookmarkEntries(n,true);var exercise=questions[n].bookmark;
  var folder=Folder(n);var saveName=exercise.saveAs??"wuhan.html";
  var imageName=exercise.imageAs??"he.jpg";
  // File names with directory parts are rejected so both checks stay inside the question folder;
  // only the bookmark result is returned then.
  if(Path.GetFileName(saveName)!=saveName||Path.GetFileName(imageName)!=imageName)return entries;
  var saved=Path.Combine(folder,saveName);var stem=Path.GetFileNameWithoutExtension(saveName);
  Func<string,bool> completeImage=src=>CompleteImage(folder,stem,src);
  // 2<<20 is 2 MiB; larger saved pages are not read, so the page check stays unmet.
  if(File.Exists(saved)&&new FileInfo(saved).Length<(2<<20))
  {
   var html=File.ReadAllText(saved);
   var originalText=File.ReadAllText(Path.Combine(root,"wuhan-site",exercise.savePage??"index.html"));
   var originalParagraphs=Regex.Matches(originalText,"(?is)<p[^>]*>(.*?)</p>").Cast<Match>()
    .Select(m=>WebUtility.HtmlDecode(m.Groups[1].Value).Trim()).ToArray();
   // Entities are decoded on both sides so paragraphs compare as text even when the saved page
   // encodes characters differently.
   Func<string,bool>containsLogicalText=p=>WebUtility.HtmlDecode(html).Contains(p);
   var heading=exercise.savePage==null||exercise.savePage=="index.html"?"武汉——英雄之城，魅力之都":exercise.page;
   // "paragraph" mode requires the whole saved file, trimmed, to equal the decoded text of the
   // first paragraph of the source page.
   if(exercise.saveMode=="paragraph")
   {
    if(originalParagraphs.Length>0&&html.Trim()==originalParagraphs[0])entries[1]="已保存";
   }
   else
   {
    // Other modes require the expected h1 heading and every source paragraph to be present before
    // image references are checked.
    if(html.Contains("<h1>"+heading+"</h1>")&&originalParagraphs.Length>0&&originalParagraphs.All(containsLogicalText))
    {
     // Sources are URL-unescaped so "R-C%20(1).jpg" compares equal to the file name "R-C (1).jpg".
     var imageSources=Regex.Matches(html,"(?i)<img\\s+[^>]*?src\\s*=\\s*[\"']([^\"']+)[\"']")
      .Cast<Match>().Select(m=>Uri.UnescapeDataString(m.Groups[1].Value)).ToArray();
     var originalSources=Regex.Matches(originalText,"(?i)<img\\s+[^>]*?src\\s*=\\s*[\"']([^\"']+)[\"']")
      .Cast<Match>().Select(m=>Path.GetFileName(m.Groups[1].Value)).ToArray();
     // The saved page must reference the same image file names in the same order as the source
     // page, ignoring case.
     var imagesMatch=imageSources.Select(Path.GetFileName).SequenceEqual(originalSources,StringComparer.OrdinalIgnoreCase);
     // "complete" mode needs each image to resolve through CompleteImage to a byte-identical copy
     // in the companion folder.
     if(exercise.saveMode=="complete")
     {
      if(imagesMatch&&imageSources.Length>0&&imageSources.All(completeImage))entries[1]="已保存";
     }
     else if(imagesMatch&&imageSources.Length>0&&!imageSources.Any(src=>src.Contains(stem+"_files/")||src.Contains(stem+".assets/"))&&
      !Directory.Exists(Path.Combine(folder,stem+"_files"))&&!Directory.Exists(Path.Combine(folder,stem+".assets")))
      entries[1]="已保存";
    }
   }
  }
  var images=new[]{"OIP-C.jpg","R-C.jpg","R-C (1).jpg","wh860.jpg"};
  // An imageIndex of 0 falls back to 3; the value is 1-based, so 3 selects images[2] "R-C (1).jpg"
  // and 1 selects "OIP-C.jpg".
  var imageIndex=(exercise.imageIndex==0?3:exercise.imageIndex)-1;
  var savedImage=Path.Combine(folder,imageName);
  if(imageIndex>=0&&imageIndex<images.Length&&File.Exists(savedImage))
  {
   // In link-only mode the saved file must be under 8 KiB and hold one absolute file URI naming
   // the copy in this question's img folder.
   if(exercise.linkOnly)
   {
    Uri link;
    if(new FileInfo(savedImage).Length<8192&&Uri.TryCreate(File.ReadAllText(savedImage).Trim(),UriKind.Absolute,out link)&&link.IsFile&&
      string.Equals(link.LocalPath,Path.Combine(folder,"img",images[imageIndex]),StringComparison.OrdinalIgnoreCase))
     entries[2]="已保存";
   }
   else if(SameFile(savedImage,Path.Combine(root,"wuhan-site","img",images[imageIndex])))
    entries[2]="已保存";
  }
  return entries;
 }
 bool CompleteImage(string folder,string stem,string src)
 {
  // 保存后的网页可能以 ./ 相对路径引用同一个 _files 或 .assets 文件夹。
  var components=src.TrimStart('.','/').Split('/');
  if(components.Length!=2||components[0]!=stem+"_files"&&components[0]!=stem+".assets"||
   Path.GetFileName(components[1])!=components[1])return false;
  var saved=Path.Combine(folder,components[0],components[1]);
  var source=Path.Combine(root,"wuhan-site","img",components[1]);
  return File.Exists(saved)&&File.Exists(source)&&SameFile(saved,source);
 }
 /// <summary>
 /// Returns one slot per step, empty when the file is missing, too large or not valid JSON;
 /// reference mode reads the other-favorites root when the exercise asks for it.
 /// </summary>
 string[]ReadBookmarkEntries(int n,bool reference)
 {
  var entries=new string[questions[n].steps.Length];
  for(int i=0;i<entries.Length;i++)entries[i]="";
  var path=Path.Combine(BookmarkProfile(n),"Default","Bookmarks");
  if(!File.Exists(path))return entries;
  BrowserBookmarks data;
  try
  {
   // ReadWrite and Delete sharing lets the file be read while the browser still holds it open or
   // replaces it.
   using(var stream=new FileStream(path,FileMode.Open,FileAccess.Read,FileShare.ReadWrite|FileShare.Delete))
   using(var reader=new StreamReader(stream))
   {
    if(stream.Length>json.MaxJsonLength)return entries;
    data=json.Deserialize<BrowserBookmarks>(reader.ReadToEnd());
   }
  }
  catch(ArgumentException){return entries;}
  catch(InvalidOperationException){return entries;}
  BookmarkNode bar;
  if(data==null||data.roots==null||!data.roots.TryGetValue(reference&&questions[n].bookmark.otherFavorites?"other":"bookmark_bar",out bar)||bar==null||bar.children==null)return entries;
  var candidates=new List<string[]>();
  // Candidates come from top-level links with folder "" and from links one folder deep; deeper
  // nesting is not scanned.
  AddBookmarkEntries(candidates,bar.children,"",Folder(n));
  foreach(var node in bar.children.Where(node=>node!=null&&node.type=="folder"))
   AddBookmarkEntries(candidates,node.children,node.name,Folder(n));
  if(reference)
  {
   var exercise=questions[n].bookmark;
   var group=exercise.group??"武汉";var page=exercise.name??"美食文化";
   // Reference mode only needs one candidate whose folder, name and target file all match; slot 0
   // then holds "group/page" and the other slots stay empty.
   Func<string[],int>score=c=>c[0]==group&&c[1]==page&&c[2]==(exercise.target??"detail.html")?10:0;
   if(candidates.Any(c=>score(c)>0))entries[0]=group+"/"+page;
   return entries;
  }
  // Steps are matched by position to folder, name and file; e.g. wants "学习","课表","detail.html"
  // worth 2,2,1 against candidate "学习","课表","index.html" score 4, and the highest scorer wins.
  Func<string[],int>scoreForSite=candidate=>questions[n].steps.Where((step,i)=>candidate[i]==step.want).Sum(step=>step.points);
  return candidates.OrderByDescending(scoreForSite).FirstOrDefault()??entries;
 }
 /// <summary>
 /// Keeps only file: links whose directory is exactly the question folder, so pages in subfolders
 /// or elsewhere are ignored; file names are lower-cased for comparison.
 /// </summary>
 static void AddBookmarkEntries(List<string[]>candidates,BookmarkNode[]nodes,string folder,string workspace)
 {
  if(nodes==null)return;
  foreach(var node in nodes)
  {
   if(node==null||node.type!="url")continue;
   Uri uri;
   if(!Uri.TryCreate(node.url,UriKind.Absolute,out uri)||!uri.IsFile)continue;
   var file=uri.LocalPath;
   if(!string.Equals(Path.GetDirectoryName(file),workspace,StringComparison.OrdinalIgnoreCase))continue;
   candidates.Add(new[]{folder??"",node.name??"",Path.GetFileName(file).ToLowerInvariant()});
  }
 }
 /// <summary>
 /// The fingerprint lists each entry's path relative to the folder with its attributes and last
 /// write ticks, sorted case-insensitively, so any add, delete, rename, attribute change or write
 /// alters it.
 /// </summary>
 string ImportedFileState(int n)
 {
  var folder=Folder(n);
  return string.Join("\n",Directory.EnumerateFileSystemEntries(folder,"*",SearchOption.AllDirectories)
   .OrderBy(path=>path,StringComparer.OrdinalIgnoreCase).Select(path=>
  {
   var info=new FileInfo(path);
   return path.Substring(folder.Length)+":"+info.Attributes+":"+info.LastWriteTimeUtc.Ticks;
  }));
 }
 /// <summary>
 /// Copies the whole material tree without overwriting files already present, then creates the
 /// listed empty folders and marks the listed files read-only and hidden; every listed path goes
 /// through PathInside.
 /// </summary>
 void PrepareImportedMaterial(int n)
 {
  var question=questions[n];var folder=Folder(n);
  if(question.importedMaterial!=null)
  {
   // 外部题源可以携带多个文件和多级文件夹，不能只复制 index.html。
   var source=selectedPaper.Materials==null?PathInside(Path.Combine(root,"万维调考","素材"),question.importedMaterial):PathInside(MaterialRoot,question.importedMaterial);
   foreach(var item in Directory.EnumerateFiles(source,"*",SearchOption.AllDirectories))
   {
    // Adding 1 to the source length drops the separator too, leaving a path relative to the
    // material folder.
    var destination=Path.Combine(folder,item.Substring(source.Length+1));
    Directory.CreateDirectory(Path.GetDirectoryName(destination));
    if(!File.Exists(destination))File.Copy(item,destination);
   }
  }
  foreach(var child in question.initialDirectories??new string[0])
   Directory.CreateDirectory(PathInside(folder,child));
  foreach(var child in question.hiddenReadOnlyFiles??new string[0])
  {
   var hidden=PathInside(folder,child);
   File.SetAttributes(hidden,FileAttributes.ReadOnly|FileAttributes.Hidden|FileAttributes.Archive);
  }
 }
 /// <summary>
 /// Normalizes both paths and accepts the folder itself or anything below it; e.g. "..\x" resolves
 /// outside and throws, while the unnormalized combined path is what gets returned.
 /// </summary>
 static string PathInside(string folder,string child)
 {
  var combined=Path.Combine(folder,child);
  var basePath=Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar,Path.AltDirectorySeparatorChar);
  var full=Path.GetFullPath(combined).TrimEnd(Path.DirectorySeparatorChar,Path.AltDirectorySeparatorChar);
  if(!string.Equals(full,basePath,StringComparison.OrdinalIgnoreCase)&&
   !full.StartsWith(basePath+Path.DirectorySeparatorChar,StringComparison.OrdinalIgnoreCase))
   throw new IOException("题目中的路径超出了本题文件夹："+child);
  return combined;
 }
 /// <summary>
 /// Preferences are written only when absent, so later changes made inside the browser survive;
 /// downloads and Save As default to the question folder and the profile folder is marked hidden.
 /// </summary>
 static void PrepareOfflineSaveLocation(string profile,string questionFolder)
 {
  var defaultProfile=Path.Combine(profile,"Default");
  var preferences=Path.Combine(defaultProfile,"Preferences");
  Directory.CreateDirectory(defaultProfile);
  var profileDirectory=new DirectoryInfo(profile);
  profileDirectory.Attributes|=FileAttributes.Hidden;
  if(File.Exists(preferences))return;
  var settings=new Dictionary<string,object>
  {
   {"download",new Dictionary<string,object>{{"default_directory",questionFolder},{"prompt_for_download",true}}},
   {"savefile",new Dictionary<string,object>{{"default_directory",questionFolder}}}
  };
  File.WriteAllText(preferences,new JavaScriptSerializer().Serialize(settings),new UTF8Encoding(false));
 }
 static Process StartOfflinePracticeBrowser(string edge,string profile,string path,string folder)
 {
  PrepareOfflineSaveLocation(profile,folder);
  // No proxy plus a resolver rule that maps every host to not found keeps the offline page from
  // loading network resources.
  return Process.Start(edge,"--user-data-dir=\""+profile+"\" --no-first-run --no-default-browser-check --disable-sync --disable-background-mode --no-proxy-server --host-resolver-rules=\"MAP * ~NOTFOUND\" --disable-background-networking --new-window \""+new Uri(path).AbsoluteUri+"\"");
 }
 /// <summary>
 /// HTML main files open in the offline browser; other files open in the app chosen by extension,
 /// or in the question folder when that app is not found.
 /// </summary>
 void OpenImportedQuestion(int n)
 {
  var main=questions[n].primaryFile;
  if(main!=null)
  {
   var file=PathInside(Folder(n),main);
   switch(Path.GetExtension(main).ToLowerInvariant())
   {
    case ".htm":case".html":
     var edge=ExamApps.Edge
      ?? throw new IOException("找不到 Microsoft Edge，无法打开本题离线网页。");
     var profile=BookmarkProfile(n);
     TrackPracticeBrowser(n,StartOfflinePracticeBrowser(edge,profile,file,Folder(n)));
     break;
    default:
     var app=main.EndsWith(".docx")?ExamApps.Word:main.EndsWith(".xlsx")?ExamApps.Excel:main.EndsWith(".pptx")?ExamApps.Slides:main.EndsWith(".psd")?ExamApps.Photoshop:ExamApps.DevCpp;
     if(app==null)OpenTaskFolder(n);else Process.Start(app,"\""+file+"\"");
     break;
   }
  }
  else if(questions[n].importedMaterial!=null)OpenTaskFolder(n);
  var question=questions[n];
  // The prompt text is fixed for sourceWeb, taken from the first step's review note for source,
  // and omitted for sourceFiles.
  ShowTaskPrompt(n,question.type=="sourceWeb"?"在本题的 Edge 窗口中按 Ctrl+S。展开「保存类型」，按题目选择「网页，全部」「网页，仅 HTML」或「网页，单个文件」，再保存到本题文件夹。":
   question.type=="source"?question.steps[0].review:null);
 }
 /// <summary>
 /// Per-question material copied by the constructor when the paper brings its own Materials; it is
 /// deleted with the session.
 /// </summary>
 internal string MaterialRoot{get{return Path.Combine(session,"初始素材");}}
 TimeSpan Remaining{get{
  // PracticePaper.Minutes (two hours) offline or the online paper's limit, minus time since the
  // window was shown; it becomes negative after expiry.
  return TimeSpan.FromSeconds(selectedPaper.Online==null?PracticePaper.Minutes*60:selectedPaper.Online.Seconds)-elapsed.Elapsed;}}
 public PracticeWindow(string account,PracticePaper selectedPaper,ScorerModule scorer=null)
 {
  this.account=account;this.selectedPaper=selectedPaper;
  // The scorer version check runs first, so an incompatible paper fails before any material is
  // copied or controls are built.
  this.scorer=scorer??ScorerModule.BuiltIn;this.scorer.Require(selectedPaper.MinimumScorerVersion);
  if(selectedPaper.Materials!=null)PracticeCache.CopyMaterials(selectedPaper.Materials,MaterialRoot);
  questions=selectedPaper.Questions;
  // Slot shapes: a python question gets code and language, sql and settings questions one slot per
  // step, everything else one slot; e.g. an sql question with three steps starts as three empty
  // strings.
  answers=questions.Select(q=>Enumerable.Repeat("",q.type=="python"?2:(q.type=="sql"||q.type=="settings")?q.steps.Length:1).ToArray()).ToArray();
  touched=new bool[questions.Length];usePython=new bool[questions.Length];
  flags=new bool[questions.Length];numbers=new Button[questions.Length];
  questionCaptions=new string[questions.Length];
  Text="技考云 · "+selectedPaper.Title;BackColor=Canvas;KeyPreview=true;
  MinimumSize=new Size(840,560);ClientSize=new Size(1120,690);
  var top=new Panel{Dock=DockStyle.Top,Height=64,BackColor=Navy};Controls.Add(top);
  Caption(top,"计算机类技能高考模拟练习",18,8,386,31,22,White);
  Caption(top,selectedPaper.Title,19,39,385,16,12,LightText);
  var candidate=Caption(top,account,0,9,125,44,15,LightText);
  candidate.AccessibleName="练习账号 "+account;
  var timeLabel=Caption(top,"剩余时间",0,6,105,17,12,LightText);
  clock=Caption(top,Remaining.ToString("hh\\:mm\\:ss"),0,23,105,32,24,White);
  submit=ActionButton(top,"交卷",Rectangle.Empty,Gold,16,()=>Submit(false),Ink);
  var exit=ActionButton(top,"退出",Rectangle.Empty,Red,15,Close);
  var navigator=new Panel{BackColor=Surface,BorderStyle=BorderStyle.FixedSingle};Controls.Add(navigator);
  navigator.BackColor=CardBlue;
  summary=Caption(navigator,"",4,0,288,24,13,Color.Black);
  summary.BackColor=CardSurface;
  card.AutoScroll=true;card.FlowDirection=FlowDirection.TopDown;
  card.WrapContents=false;card.BackColor=CardBlue;navigator.Controls.Add(card);
  BuildAnswerCard();
  body.BackColor=Surface;body.BorderStyle=BorderStyle.FixedSingle;Controls.Add(body);
  title=Caption(body,"",0,0,600,QuestionHeaderHeight,17,White);title.BackColor=Accent;
  fieldList.AutoScroll=true;fieldList.FlowDirection=FlowDirection.TopDown;
  fieldList.WrapContents=false;fieldList.Padding=new Padding(16,12,0,CardColumns);
  body.Controls.Add(fieldList);
  footer.Height=48;footer.BackColor=Surface;footer.Dock=DockStyle.Bottom;
  body.Controls.Add(footer);
  taskTools.Bounds=new Rectangle(9,7,CardColumns+237,3*CardColumns+4);
  taskTools.BackColor=Surface;footer.Controls.Add(taskTools);
  prev=ActionButton(footer,"上一题 F1",Rectangle.Empty,White,13,()=>ShowQuestion(index-1),Ink);
  next=ActionButton(footer,"下一题 F2",Rectangle.Empty,Green,13,()=>ShowQuestion(index+1));
  mark=ActionButton(footer,"标记 F3",Rectangle.Empty,Gold,13,ToggleMark,Ink);
  foreach(var b in new[]{prev,next,mark})b.UseCompatibleTextRendering=true;
  // Every bound is derived from the client size; this runs on each Resize and once at the end of
  // the constructor.
  Action layout=()=>
  {
   int w=ClientSize.Width,h=ClientSize.Height;
   submit.Bounds=new Rectangle(w-161,13,88,38);exit.Bounds=new Rectangle(w-68,13,54,38);
   clock.Left=submit.Left-118;timeLabel.Left=clock.Left;candidate.Left=clock.Left-143;
   navigator.Bounds=new Rectangle(8,76,295,h-84);
   // The card leaves 32 pixels (3*10+2) at the bottom of the navigator for the summary line.
   card.Bounds=new Rectangle(3,3,289,navigator.ClientSize.Height-3*CardColumns-2);
   summary.Top=navigator.ClientSize.Height-26;
   body.Bounds=new Rectangle(308,76,w-318,h-84);
   title.Width=body.ClientSize.Width;
   fieldList.Bounds=new Rectangle(0,QuestionHeaderHeight,body.ClientSize.Width,Math.Max(0,body.ClientSize.Height-footer.Height-QuestionHeaderHeight));
   int right=body.ClientSize.Width-CardColumns;
   mark.Bounds=new Rectangle(right-90,8,90,32);
   next.Bounds=new Rectangle(mark.Left-83,8,77,32);
   prev.Bounds=new Rectangle(next.Left-83,8,77,32);
   ResizeFields();
  };
  Resize+=(sender,e)=>layout();
  // KeyPreview makes F1 to F3 reach the form even when a field has focus; other keys pass through
  // unchanged.
  KeyDown+=(sender,e)=>
  {
   switch(e.KeyCode)
   {
    case Keys.F1:ShowQuestion(index-1);break;
    case Keys.F2:ShowQuestion(index+1);break;
    case Keys.F3:ToggleMark();break;
    default:return;
   }
   e.SuppressKeyPress=true;
  };
  // Closing is refused during grading, confirmed before hand-in, and allowed silently after
  // submission; modal is set while the question box is open so the timer cannot hand in meanwhile.
  FormClosing+=(sender,e)=>
  {
   if(grading){e.Cancel=true;return;}
   if(!submitted){modal=true;e.Cancel=MessageBox.Show(this,"退出并放弃本次作答？","退出",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2)!=DialogResult.Yes;modal=false;}
  };
  // Every 500 ms the clock is redrawn, exited browsers are dropped and trigger a re-read of saved
  // work, and an expired attempt is handed in unless a dialog or grading is under way.
  timer.Interval=500;timer.Tick+=(sender,e)=>
  {
   var left=Remaining;
   clock.Text=left.TotalSeconds<=0?"00:00:00":left.ToString("hh\\:mm\\:ss");
   if(taskPrompt!=null)taskPrompt.UpdateClock(clock.Text);
   var exited=practiceBrowsers.Where(entry=>entry.Value.HasExited).Select(entry=>entry.Key).ToArray();
   if(exited.Length>0)
   {
    foreach(var id in exited)ForgetPracticeBrowser(id);
    RefreshSavedAnswers();UpdateCard();
   }
   if(left.TotalSeconds<=0&&!modal&&!grading)Submit(true);
  };
  // Returning to the paper re-reads saved work, but only once some question has been prepared.
  Activated+=(sender,e)=>
  {
   if(!grading&&!submitted&&touched.Any(v=>v)){RefreshSavedAnswers();UpdateCard();}
  };
  // The clock starts only when the window first appears, so construction time is not counted.
  Shown+=(sender,e)=>{elapsed.Start();timer.Start();};
  // Cleanup order: prompt, timer, database helper, then browsers, whose handles are released even
  // if they ignore the close request; the session folder is removed last, and I/O failures leave
  // it in the temp folder.
  FormClosed+=(sender,e)=>
  {
   CloseTaskPrompt(false);
   timer.Dispose();
   try{StopDatabase();}catch(IOException){}
   foreach(var p in practiceBrowsers.Keys.ToArray())if(!ClosePracticeBrowser(p))ForgetPracticeBrowser(p);
   try
   {
    if(Directory.Exists(session))RemoveAttemptDirectory(new DirectoryInfo(session));
   }
   catch(IOException){}
   catch(UnauthorizedAccessException){}
  };
  layout();ShowQuestion(0);
 }
 /// <summary>
 /// Recursive delete: a reparse-point directory is deleted as a link only, and read-only flags are
 /// cleared on ordinary files and on directories so Delete succeeds.
 /// </summary>
 static void RemoveAttemptDirectory(DirectoryInfo directory)
 {
  // 重解析点只删除链接本身；不能沿样例文件夹接口删除真实内容。
  if((directory.Attributes&FileAttributes.ReparsePoint)!=0){directory.Delete();return;}
  foreach(var entry in directory.EnumerateFileSystemInfos())
  {
   var child=entry as DirectoryInfo;
   if(child!=null)RemoveAttemptDirectory(child);
   else
   {
    if((entry.Attributes&FileAttributes.ReparsePoint)==0&&(entry.Attributes&FileAttributes.ReadOnly)!=0)entry.Attributes&=~FileAttributes.ReadOnly;
    entry.Delete();
   }
  }
  if((directory.Attributes&FileAttributes.ReadOnly)!=0)directory.Attributes&=~FileAttributes.ReadOnly;
  directory.Delete();
 }
 /// <summary>
 /// Width is the list width minus 52 with a floor of 220, e.g. 600 gives 548; labels and radio
 /// buttons get heights measured with word wrap, and combo boxes are capped at 270.
 /// </summary>
 void ResizeFields()
 {
  int width=Math.Max(220,fieldList.ClientSize.Width-52);
  foreach(Control control in fieldList.Controls)
  {
   control.Width=control is ComboBox?Math.Min(CardContentWidth,width):width;
   var label=control as Label;
   if(label!=null)label.Height=Math.Max(28,TextRenderer.MeasureText(label.Text,label.Font,new Size(width-5,10000),TextFormatFlags.WordBreak).Height+9);
   var option=control as RadioButton;
   if(option!=null)option.Height=Math.Max(34,TextRenderer.MeasureText(option.Text,option.Font,new Size(width-26,10000),TextFormatFlags.WordBreak).Height+10);
  }
 }
 /// <summary>
 /// Labels are created without a width; ResizeFields sizes them once all fields are added.
 /// </summary>
 void AddText(string text,int size,Color?color=null)
 {
  fieldList.Controls.Add(new Label{Text=text,AutoSize=false,Font=new Font("Microsoft YaHei",size,GraphicsUnit.Pixel),ForeColor=color??Ink});
 }
 /// <summary>
 /// Maps module names to answer-card section titles; the three office modules share one section and
 /// unknown modules keep their own name.
 /// </summary>
 static string CardSection(string module)
 {
  switch(module)
  {
   case "计算机基础":return "计算机基础知识";
   case "操作系统":return "操作系统的使用";
   case "网络应用":return "计算机网络应用";
   case "文字处理":case "电子表格":case "演示文稿":return "WPS办公软件";default:return module;
  }
 }
 void BuildAnswerCard()
 {
  var roman=new[]{"一","二","三","四","五","六","七"};
  var order=new Dictionary<string,int>{{"计算机基础知识",0},{"操作系统的使用",1},{"计算机网络应用",2},{"WPS办公软件",3},{"程序设计",4},{"数据库应用",5},{"图像处理",6}};
  // Sections follow the order table; unknown sections sort last with int.MaxValue, and the stable
  // OrderBy keeps them in first-appearance order.
  var sections=Enumerable.Range(0,questions.Length).GroupBy(n=>CardSection(questions[n].module)).OrderBy(section=>{int position;return order.TryGetValue(section.Key,out position)?position:int.MaxValue;});
  int sectionIndex=0;
  foreach(var section in sections)
  {
   var group=section.ToArray();
   // The kind shown in the label comes from the section's first question only.
   string type=questions[group[0]].type=="choice"?"单选题":section.Key=="程序设计"?"编程题":"操作题";
   string sectionNumeral=sectionIndex<roman.Length?roman[sectionIndex]:(sectionIndex+1).ToString();sectionIndex++;
   // Imported papers present the point total as a cap on automatic scoring instead of a plain
   // total.
   string label=sectionNumeral+"、"+section.Key+"（"+type+(selectedPaper.IsImported?"，自动判分上限 ":"，共")+group.Sum(n=>questions[n].Points)+"分）";
   // Rows are rounded up: 12 questions need 2 rows, giving 6+2*27=60 pixels.
   var grid=new FlowLayoutPanel{Width=CardContentWidth,Height=6+((group.Length+CardColumns-1)/CardColumns)*27,BackColor=CardSurface,Margin=new Padding(0,0,0,7),Padding=new Padding(0,3,0,0)};
   var header=ActionButton(card,label,new Rectangle(0,0,CardContentWidth,28),CardHeader,13,()=>{grid.Visible=!grid.Visible;},null);
   header.Margin=Padding.Empty;
   header.TextAlign=ContentAlignment.MiddleLeft;
   header.AccessibleName=label;
   header.Paint+=(sender,e)=>
   {
    int arrowCenterX=header.Width-13;
    int arrowCenterY=header.Height/2;
    using(var pen=new Pen(Color.White,1.5f))
    {
     // While expanded the apex is drawn upward; collapsing flips the y offsets so the arrow points
     // down.
     int direction=grid.Visible?1:-1;
     e.Graphics.DrawLines(pen,new[]
      {new Point(arrowCenterX-4,arrowCenterY+2*direction),new Point(arrowCenterX,arrowCenterY-2*direction),new Point(arrowCenterX+4,arrowCenterY+2*direction)});
    }
   };
   // 折叠状态改变时让整块标题条立即重绘。
   grid.VisibleChanged+=(sender,e)=>header.Invalidate();
   card.Controls.Add(grid);
   for(int x=0;x<group.Length;x++)
   {
    int n=group[x];
    string display=(x+1).ToString();
    // Office questions are labelled by module in 40-pixel buttons instead of a number in 23-pixel
    // buttons.
    if(section.Key=="WPS办公软件")display=questions[n].module=="文字处理"?"文字":questions[n].module=="电子表格"?"表格":"演示";
    questionCaptions[n]=label+" （当前第"+(x+1)+"题，共"+group.Length+"题） -- "+questions[n].Points+"分";
    var button=new QuestionNumberButton{Text=display,Size=new Size(section.Key=="WPS办公软件"?40:23,23),FlatStyle=FlatStyle.Flat,Cursor=Cursors.Hand,Font=new Font("Microsoft YaHei",11,GraphicsUnit.Pixel)};
    grid.Controls.Add(button);
    // n is a fresh variable each iteration, so every button opens its own question.
    button.Click+=(sender,e)=>ShowQuestion(n);
    button.AccessibleName=section.Key+" 第"+(x+1)+"题（全卷第"+(n+1)+"题）";
    button.Margin=new Padding(2);
    button.UseCompatibleTextRendering=true;
    numbers[n]=button;
   }
  }
 }
 /// <summary>
 /// Ignored while grading or out of range; moving to another question closes the task prompt, then
 /// the fields are rebuilt and the card scrolls to the current button.
 /// </summary>
 void ShowQuestion(int n)
 {
  if(n<0||n>=questions.Length||grading)return;
  if(n!=index)CloseTaskPrompt(true);
  index=n;fieldList.SuspendLayout();
  while(fieldList.Controls.Count>0)fieldList.Controls[0].Dispose();
  var question=questions[n];
  while(taskTools.Controls.Count>0)taskTools.Controls[0].Dispose();taskTools.Visible=question.type!="choice";
  title.Text="  "+questionCaptions[n];
  AddText(question.title,19);
  if(question.type=="choice")
  {
   if(question.steps[0].review!=null)AddText(question.steps[0].review,15,Muted);
   foreach(var value in question.options)
   {
    var option=value;
    var radio=new RadioButton{Text=option,Height=34,Checked=answers[n][0]==option,
     ForeColor=Ink,Font=new Font("Microsoft YaHei",16,GraphicsUnit.Pixel)};
    // Only the button becoming checked stores its option, so the uncheck event of the previous
    // option does not clear the answer.
    radio.CheckedChanged+=(sender,e)=>{if(radio.Checked)SetAnswer(n,0,option);};
    fieldList.Controls.Add(radio);
   }
  }
  else ShowPractical(n);
  prev.Enabled=n>0;next.Enabled=n<questions.Length-1;
  ResizeFields();fieldList.ResumeLayout();fieldList.AutoScrollPosition=Point.Empty;
  // The section grid is shown again in case it was collapsed, otherwise the scroll position below
  // could not reach the button.
  var current=numbers[n];current.Parent.Show();
  card.PerformLayout();
  int currentY=current.Parent.Top+current.Top;
  if(n==0)card.AutoScrollPosition=Point.Empty;
  else if(currentY<0||currentY+current.Height>card.ClientSize.Height)card.AutoScrollPosition=new Point(0,Math.Max(0,currentY-card.AutoScrollPosition.Y-card.ClientSize.Height/2));
  UpdateCard();
 }
 void SetAnswer(int n,int k,string value){answers[n][k]=value;UpdateCard();}
 void ToggleMark(){flags[index]=!flags[index];UpdateCard();}
 /// <summary>
 /// Python answers count only when the code, without carriage returns and trimmed, differs from
 /// both starter texts; slot 1 always holds the language name, so it is not consulted.
 /// </summary>
 bool Answered(int n)
 {
  if(questions[n].type=="python")
  {
   string current=answers[n][0].Replace("\r","").Trim();
   return current!=""&&current!=questions[n].starter.Trim()&&current!=questions[n].cStarter.Trim();
  }
  return answers[n].Any(v=>!string.IsNullOrWhiteSpace(v));
 }
 void UpdateCard()
 {
  int answered=0;
  for(int i=0;i<questions.Length;i++)
  {
   bool done=Answered(i);if(done)answered++;
   var button=numbers[i];
   bool current=i==index;
   // Colour priority is current, then flagged, then answered, then white, so a flagged answered
   // question shows orange.
   button.BackColor=current?CardBlue:flags[i]?Color.Orange:done?Color.LimeGreen:White;
   button.ForeColor=current?White:Color.Black;
   button.FlatAppearance.BorderColor=Color.Gray;
   button.FlatAppearance.BorderSize=1;
   button.AccessibleDescription=(done?"已作答":"未作答")+(flags[i]?"，已标记":"");
  }
  summary.Text="  已答 "+answered+"  │  未答 "+(questions.Length-answered)+"  │  标记 "+flags.Count(f=>f);
  mark.Text=flags[index]?"取消标记 F3":"标记 F3";
 }
 /// <summary>
 /// Hand-in flow: confirm unless time is up, refresh saved work, grade on a background task, upload
 /// or save locally, then close on success; any exception keeps the attempt open.
 /// </summary>
 async void Submit(bool expired)
 {
  // Setting modal first keeps the timer and a second click out until the finally block resets it.
  if(grading||submitted||modal)return;modal=true;
  try
  {
   CloseTaskPrompt(false);
   RefreshSavedAnswers();
   int missing=Enumerable.Range(0,questions.Length).Count(n=>!Answered(n));
   if(!expired)
   {
    bool confirmed=ConfirmSubmission(missing);
    // Time may run out while the confirmation is open; the dialog then cancels itself and the
    // hand-in continues as expired.
    expired=Remaining<=TimeSpan.Zero;
    if(!confirmed&&!expired)return;
    RefreshSavedAnswers();
   }
   var remaining=Remaining;
   // The scorer needs a live database for mysql answers; StartDatabase returns early when a helper
   // is already running.
   for(int i=0;i<questions.Length;i++)if(questions[i].type=="mysql"&&answers[i][0].Length>0)StartDatabase(i);
   grading=true;timer.Stop();Enabled=false;submit.Text="判分中";
   Directory.CreateDirectory(session);
   // The scorer reads these frozen copies from the session folder instead of the live answers
   // array.
   File.WriteAllText(Path.Combine(session,"试卷.json"),selectedPaper.Json);
   File.WriteAllText(Path.Combine(session,"answers.json"),json.Serialize(answers));
   finalMarks=await Task.Run(()=>Grade());
   // Online upload may return null; the result is then kept for later upload and no local practice
   // record is written.
   if(selectedPaper.Online!=null)finalMarks=await Task.Run(()=>selectedPaper.Online.Submit(questions,answers,finalMarks));
   if(finalMarks==null)MessageBox.Show(this,"成绩已加密保存在本机。下次用同一考生账号登录在线考试时会自动补传。","成绩待同步");
   if(selectedPaper.Online==null&&finalMarks!=null)
   {
    try{PracticeRecord.Save(account,selectedPaper,finalMarks);}
    catch(IOException ex){MessageBox.Show(this,ex.Message,"刷题记录未保存");}
    catch(UnauthorizedAccessException ex){MessageBox.Show(this,ex.Message,"刷题记录未保存");}
   }
   // 结果报告显示交卷时的剩余时间。
   finalRemaining=remaining;
   submitted=true;
  }
  catch(Exception ex)
  {
   // 不要因为首次判分失败而结束作答。
   MessageBox.Show(this,ex.Message,"未完成判分，作答仍保留");
  }
  finally
  {
   modal=false;grading=false;Enabled=true;submit.Text="交卷";
   if(submitted)Close();
   else
   {
    RestorePaperFromExternalTask();
    // After a failed expired hand-in the timer stays stopped, so it is not retried every 500 ms.
    if(!expired)timer.Start();
   }
  }
 }
 // 确认码只是防误触机制，不是防止拍摄或远程控制的真实防作弊方案。
 bool ConfirmSubmission(int missing)
 {
  string warning="已答 "+(questions.Length-missing)+" 题，未答 "+missing+" 题。继续交卷？";
  // The upper bound is exclusive, so codes run from 1000 to 9999.
  string code=new Random().Next(1000,10000).ToString();
  using(var dialog=new Form{Text="核对答题进度",ClientSize=new Size(438,196),
   StartPosition=FormStartPosition.CenterParent,Font=new Font("Microsoft YaHei",10),
   FormBorderStyle=FormBorderStyle.FixedDialog,BackColor=Surface,
   MaximizeBox=false,MinimizeBox=false,ShowInTaskbar=false})
  using(var expiryTimer=new System.Windows.Forms.Timer{Interval=250})
  {
   var dialogHeader=new Panel{Dock=DockStyle.Top,Height=47,BackColor=Navy};
   dialog.Controls.Add(dialogHeader);
   var heading=Caption(dialogHeader,dialog.Text,18,0,400,47,19,White);
   var hint=Caption(dialog,warning,18,54,402,34,15,Ink);
   var input=new TextBox{AccessibleName="交卷确认码",Bounds=new Rectangle(18,96,160,30),
    MaxLength=4,Visible=false};
   dialog.Controls.Add(input);
   Button submitNow=null;
   submitNow=ActionButton(dialog,"继续交卷",new Rectangle(304,147,116,32),Gold,15,()=>
   {
    if(input.Visible){if(input.Text==code)dialog.DialogResult=DialogResult.OK;}
    else
    {
     dialog.Text=heading.Text="确认交卷";
     hint.Text="交卷后结束本次作答。输入确认码 "+code+" 继续。";
     submitNow.Text="确认并判分";submitNow.Enabled=false;submitNow.BackColor=Line;
     dialog.AcceptButton=submitNow;input.Visible=true;input.Focus();
    }
   },Ink);
   var cancel=ActionButton(dialog,"继续作答",new Rectangle(194,147,100,32),Green,15,()=>
    {dialog.DialogResult=DialogResult.Cancel;});
   input.TextChanged+=(sender,e)=>{submitNow.Enabled=input.Text==code;submitNow.BackColor=submitNow.Enabled?Gold:Line;};
   dialog.CancelButton=cancel;dialog.ActiveControl=cancel;
   // When time runs out the dialog cancels itself; Submit then sees the expiry and grades anyway.
   expiryTimer.Tick+=(sender,e)=>{if(Remaining<=TimeSpan.Zero)dialog.DialogResult=DialogResult.Cancel;};
   expiryTimer.Start();
   return dialog.ShowDialog(this)==DialogResult.OK;
  }
 }
 /// <summary>
 /// Does nothing when grading never finished or the marks were left for later upload.
 /// </summary>
 internal void ShowResultIfSubmitted()
 {
  if(finalMarks==null)return;
  using(var score=new ScoreWindow(account,selectedPaper,finalMarks,finalRemaining))
  {
   MatchWindow(score,this);
   score.ShowDialog();
  }
 }
 /// <summary>
 /// The scorer writes scores.json into the session folder; it is read back as one mark list per
 /// question.
 /// </summary>
 MarkItem[][]Grade()
 {
  // 交卷前冻结答案，再让判分脚本读取会话文件夹中的副本。
  scorer.Grade(root,session);
  return json.Deserialize<MarkItem[][]>(File.ReadAllText(Path.Combine(session,"scores.json")));
 }
 /// <summary>
 /// Two-digit, 1-based folder names: n=0 gives "第01题", n=99 gives "第100题".
 /// </summary>
 string Folder(int n){return Path.Combine(session,"第"+(n+1).ToString("00")+"题");}
 string AnswerFile(int n){return Path.Combine(Folder(n),"作答."+questions[n].type);}
 /// <summary>
 /// Without paper materials every question shares the bundled material folder; otherwise each has a
 /// numbered subfolder, e.g. n=0 uses "1".
 /// </summary>
 string TemplateFile(int n){string material=selectedPaper.Materials==null?Path.Combine(root,"素材"):Path.Combine(MaterialRoot,(n+1).ToString());return Path.Combine(material,"作答."+questions[n].type);}
 string CodeFile(int n){return Path.Combine(Folder(n),usePython[n]?"answer.py":"answer.c");}
 /// <summary>
 /// k=0 gives tj01.sql, k=1 tj02.sql.
 /// </summary>
 string QueryFile(int n,int k){return Path.Combine(Folder(n),"tj"+(k+1).ToString("00")+".sql");}
 /// <summary>
 /// The same text seeds a new answer file and detects untouched code in RefreshSavedAnswers; in C
 /// every blank four-space line of the starter receives the Program/End block.
 /// </summary>
 string Skeleton(int n)
 {
  if(usePython[n])return questions[n].starter.TrimEnd()+"\n    # Program\n    pass\n    # End\n";
  return questions[n].cStarter.Replace("    \n","    /* Program */\n    return 0;\n    /* End */\n");
 }
 /// <summary>
 /// Different lengths fail fast; otherwise SHA-256 of both files is compared, with the first opened
 /// under sharing flags so a file held by an editor can still be read.
 /// </summary>
 static bool SameFile(string a,string b)
 {
  if(new FileInfo(a).Length!=new FileInfo(b).Length)return false;
  using(var hash=SHA256.Create()){using(var left=new FileStream(a,FileMode.Open,FileAccess.Read,FileShare.ReadWrite|FileShare.Delete))using(var right=File.OpenRead(b))return hash.ComputeHash(left).SequenceEqual(hash.ComputeHash(right));}
 }
 /// <summary>
 /// Any of the six expected entries missing, read-only or hidden counts as changed, as does the
 /// folder holding more than six entries in total; e.g. one extra file leaves one entry after
 /// Skip(6).
 /// </summary>
 static bool VariantFilesChanged(string folder)
 {
  string[]protectedEntries=new[]{"Source","Target","Example.txt","Test.pptx","Source"+Path.DirectorySeparatorChar+"code.rar",
   "Target"+Path.DirectorySeparatorChar+"Information.pptx"};
  foreach(var entry in protectedEntries)
  {
   var child=Path.Combine(folder,entry);
   if(!File.Exists(child)&&!Directory.Exists(child))return true;
   if((File.GetAttributes(child)&(FileAttributes.ReadOnly|FileAttributes.Hidden))!=0)return true;
  }
  return Directory.EnumerateFileSystemEntries(folder,"*",SearchOption.AllDirectories).Skip(protectedEntries.Length).Any();
 }
 /// <summary>
 /// Each touched question's slot holds the folder or file path, or the content, when work is found
 /// and "" otherwise; an IOException on one question leaves its previous answer and the loop
 /// continues.
 /// </summary>
 void RefreshSavedAnswers()
 {
  for(int n=0;n<questions.Length;n++)
  {
   if(!touched[n])continue;var q=questions[n];
   try
   {
    // The snapshot exists here because Prepare stores it before setting touched for sourceFiles
    // questions.
    if(q.type=="sourceFiles"){answers[n][0]=ImportedFileState(n)!=importedInitialStates[n]?Folder(n):"";continue;}
    // Any rule's expected file appearing counts as work; bookmark rules look for the browser's
    // Bookmarks file instead.
    if(q.type=="sourceWeb"){var dir=Folder(n);bool changed=q.webRules.Any(r=>r.op=="bookmark"?File.Exists(Path.Combine(BookmarkProfile(n),"Default","Bookmarks")):File.Exists(Path.Combine(dir,r.path))||r.alternate!=null&&File.Exists(Path.Combine(dir,r.alternate)));answers[n][0]=changed?dir:"";continue;}
    if(q.type=="source")continue;
    if(q.type=="files"||q.type=="mail"||q.type=="mysql")
    {
     var folder=Folder(n);
     var pptx=Path.Combine(folder,"Target","Information.pptx");
     // Each type uses a fixed sign of progress: new folders, a missing starting file, a summary
     // workbook or a read-only presentation for wz2026 files, a draft or any sent .eml for mail,
     // and a ready marker for mysql.
     bool workFound=q.fileRules!=null?VariantFilesChanged(folder):
      q.type=="files"&&q.wz2026?Directory.Exists(Path.Combine(folder,"Source","Target"))||!Directory.Exists(Path.Combine(folder,"Target"))||File.Exists(Path.Combine(folder,"创新汇总.xlsx"))||File.Exists(pptx)&&(File.GetAttributes(pptx)&FileAttributes.ReadOnly)!=0:
      q.type=="files"?Directory.Exists(Path.Combine(folder,"归档"))||File.Exists(Path.Combine(folder,"核对结果.txt"))||!File.Exists(Path.Combine(folder,"待整理","设备.txt")):
      q.type=="mail"&&q.mailFolder=="草稿箱"?File.Exists(Path.Combine(folder,"草稿.json")):q.type=="mail"?new[]{"已发送",".交卷邮件"}.Any(box=>Directory.Exists(Path.Combine(folder,box))&&Directory.GetFiles(Path.Combine(folder,box),"*.eml").Length>0)||q.environment=="qualemex-mail"&&File.Exists(Path.Combine(folder,"邮箱设置.json")):File.Exists(Path.Combine(folder,".mysql","ready"));
     answers[n][0]=workFound?folder:"";
    }
    else if(q.type=="python"){string py=CodeFile(n);string code=File.Exists(py)?File.ReadAllText(py).Replace("\r",""):"";answers[n][0]=code.Trim()==Skeleton(n).Trim()?"":code;answers[n][1]=usePython[n]?"Python":"C";}
    else if(q.type=="sql"){for(int k=0;k<answers[n].Length;k++){string p=QueryFile(n,k);answers[n][k]=File.Exists(p)?File.ReadAllText(p):"";}}
    else if(q.bookmark!=null)answers[n]=ReadBookmarkAnswer(n);
    else if(q.type=="settings"){string p=Path.Combine(Folder(n),"设置.json");if(File.Exists(p)){try{string[]v=json.Deserialize<string[]>(File.ReadAllText(p));if(v!=null&&v.Length==q.steps.Length)answers[n]=v.Select(value=>value??"").ToArray();}catch(ArgumentException){}catch(InvalidOperationException){}}}
    else{string w=AnswerFile(n);answers[n][0]=File.Exists(w)&&!SameFile(w,TemplateFile(n))?w:"";}
   }
   catch(IOException){}
  }
 }
 /// <summary>
 /// Exceptions from the action are shown in a box titled with the button caption, so failures to
 /// open tools never escape the click handler.
 /// </summary>
 void PracticalButton(string caption,Action action)
 {
  bool primary=caption=="答题";
  var button=ActionButton(taskTools,caption,new Rectangle(0,0,caption=="试题文件夹"?99:65,30),primary?Gold:caption=="重答"?Red:White,13,()=>
  {
   try{action();}
   catch(Exception ex){MessageBox.Show(this,ex.Message,caption);}
  },caption=="重答"?(Color?)null:Ink);
  button.Margin=new Padding(0,1,6,0);
 }
 void ShowPractical(int n)
 {
  var question=questions[n];
  if(question.type=="source")
  {
   AddText(question.steps[0].review,15,Muted);
   // Source questions without imported material show only the answer button, without folder or
   // reset buttons.
   if(question.importedMaterial==null){PracticalButton("答题",()=>OpenTask(n));return;}
  }
  else if(question.type=="sourceWeb")AddText("点击“答题”打开离线网页。请在本题的 Edge 窗口操作，并将文件保存到试题文件夹。",15,Muted);
  else if(question.type=="sourceFiles")AddText("点击“答题”打开真实资源管理器。"+(question.steps.Any(s=>s.review!=null)?"部分要求需要人工核对。":"文件操作结果自动判分。"),15,Muted);
  else if(question.type=="python")
  {
   var languageSelector=new ComboBox{DropDownStyle=ComboBoxStyle.DropDownList,
    AccessibleName="本题编程语言",Font=new Font("Microsoft YaHei",15,GraphicsUnit.Pixel)};
   languageSelector.Items.AddRange(new[]{"C 语言 · Dev-C++","Python · PyCharm"});
   languageSelector.SelectedIndex=usePython[n]?1:0;
   languageSelector.SelectedIndexChanged+=(sender,e)=>
   {
    usePython[n]=languageSelector.SelectedIndex==1;
    CloseTaskPrompt(true);
    RefreshSavedAnswers();UpdateCard();
   };
   fieldList.Controls.Add(languageSelector);
   AddText("点击“答题”打开所选编程软件。填写 Program 与 End 之间的内容，在编辑器中运行样例并保存。判分读取本题所选语言的源文件。",15,Muted);
  }
  else if(question.type=="mysql")AddText("点击“答题”查看连接参数，再从 Windows 开始菜单自行打开 Navicat 16 for MySQL。在 Navicat 中用“另存为外部文件”保存查询。",15,Muted);
  else if(question.type=="mail"&&question.mailFolder=="草稿箱")AddText("点击“答题”打开模拟邮箱，完成后保存到草稿箱。",15,Muted);
  else if(question.type=="mail")AddText(question.environment=="qualemex-mail"?"点击“答题”打开模拟邮箱，按题目要求填写后发送。":"点击“答题”打开模拟邮箱，添加附件后点击发送。",15,Muted);
  else if(question.type=="files")AddText("点击“答题”打开本题的资源管理器。完成操作后关闭窗口，返回试卷。",15,Muted);
  else if(question.module=="操作系统")AddText("点击“答题”打开模拟 Windows 设置。完成操作后关闭窗口，返回试卷。",15,Muted);
  else if(question.type=="sql")AddText("点击“答题”打开本卷的查询工作区。选择文件、运行查询并保存；也可以在试题文件夹中编辑对应的 SQL 文件。",15,Muted);
  else if(question.bookmark!=null)AddText("点击“答题”打开 Edge 本地站点。请使用该窗口的收藏功能，完成后关闭浏览器，再返回试卷。",15,Muted);
  else if(question.environment!=null)AddText("点击“答题”进入操作环境。完成题面要求后关闭窗口，返回试卷。",15,Muted);
  else if(question.type=="settings")AddText("点击“答题”打开本题的模拟操作窗口。完成设置后点击确定。",15,Muted);
  else AddText("点击“答题”打开本题文件。在编辑软件中按 Ctrl+S 原位保存，关闭文件后返回试卷。",15,Muted);
  // The numbered step list is omitted for wz2026 papers and for settings, python and source
  // questions; sql steps also name their query file.
  if(!question.wz2026&&question.type!="settings"&&question.type!="python"&&question.type!="source")
   for(int i=0;i<question.steps.Length;i++)AddText((i+1)+". "+question.steps[i].label+(question.steps[i].review!=null?"（人工核对）":"")+(question.type=="sql"?"（"+Path.GetFileName(QueryFile(n,i))+"）":""),16);
  PracticalButton("答题",()=>OpenTask(n));
  PracticalButton("试题文件夹",()=>
  {
   Prepare(n);OpenTaskFolder(n);
  });
  PracticalButton("重答",()=>
  {
   if(MessageBox.Show(this,"清除本题当前作答并恢复初始素材？请先关闭正在编辑的本题文件。","重答",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2)!=DialogResult.Yes)return;
   // Reset runs before reopening, so the task restarts on freshly copied material.
   ResetTask(n);OpenTask(n);
  });
 }
 /// <summary>
 /// Order matters: the prompt and database helper stop first, and a browser that will not close
 /// aborts the reset before any folder is touched.
 /// </summary>
 void ResetTask(int n)
 {
  CloseTaskPrompt(true);
  if(questions[n].type=="mysql")StopDatabase();
  if(!ClosePracticeBrowser(n))throw new IOException("请关闭本题的 Edge 窗口，再重答。");
  var current=Folder(n);
  foreach(var key in practiceSettings.Keys.Where(k=>k.StartsWith(current+"/",StringComparison.Ordinal)).ToArray())practiceSettings.Remove(key);
  // The old folder is renamed to a unique name instead of deleted; it stays in the session until
  // the window closes.
  if(Directory.Exists(current))Directory.Move(current,current+"-重答前-"+Guid.NewGuid().ToString("N"));
  for(int i=0;i<answers[n].Length;i++)answers[n][i]="";
  // Clearing touched makes the next Prepare copy the initial material again.
  touched[n]=false;
  UpdateCard();
 }
 /// <summary>
 /// Creates the question folder and first-time material; mysql questions pass through every time
 /// but only create query files that are missing.
 /// </summary>
 void Prepare(int n)
 {
  var question=questions[n];
  Directory.CreateDirectory(Folder(n));
  if(question.type=="source"||question.type=="sourceFiles"||question.type=="sourceWeb")
  {
   if(!touched[n]){PrepareImportedMaterial(n);if(question.type=="sourceFiles")importedInitialStates[n]=ImportedFileState(n);}
   touched[n]=true;
  }
  else if(question.type=="files"||question.type=="mail"||question.type=="mysql")
  {
   if(!touched[n]||question.type=="mysql")
   {
    if(question.type=="files"&&question.wz2026)
    {
     var source=Path.Combine(root,"win-files");
     Directory.CreateDirectory(Path.Combine(Folder(n),"Source"));
     Directory.CreateDirectory(Path.Combine(Folder(n),"Target"));
     foreach(var item in new[]{"Example.txt","Test.pptx"})File.Copy(Path.Combine(source,item),Path.Combine(Folder(n),item),true);
     File.Copy(Path.Combine(source,"Information.pptx"),Path.Combine(Folder(n),"Target","Information.pptx"),true);
     // The copy starts with normal attributes, because a read-only Information.pptx later counts
     // as work in RefreshSavedAnswers.
     File.SetAttributes(Path.Combine(Folder(n),"Target","Information.pptx"),FileAttributes.Normal);
     File.Copy(Path.Combine(source,"code.rar"),Path.Combine(Folder(n),"Source","code.rar"),true);
    }
    else if(question.type=="files")
    {
     var pending=Directory.CreateDirectory(Path.Combine(Folder(n),"待整理"));
     File.WriteAllText(Path.Combine(pending.FullName,"设备.txt"),"设备：显示器\r\n编号：A01",new UTF8Encoding(false));
    }
    else if(question.type=="mail")
    {
     if(!question.wz2026&&question.environment!="qualemex-mail")File.WriteAllText(Path.Combine(Folder(n),"验收清单.txt"),"设备验收清单",new UTF8Encoding(false));
    }
    else foreach(var name in new[]{"tj11.sql","tj12.sql"}){var p=Path.Combine(Folder(n),name);if(!File.Exists(p))File.WriteAllText(p,"");}
   }
   touched[n]=true;
  }
  else
  {
   if(question.bookmark!=null){if(!touched[n])PrepareBookmarkPages(n);}
   else if(question.type=="python"){if(!File.Exists(CodeFile(n)))File.WriteAllText(CodeFile(n),Skeleton(n),new UTF8Encoding(false));}
   else if(question.type=="sql"){for(int i=0;i<question.steps.Length;i++)if(!File.Exists(QueryFile(n,i)))File.WriteAllText(QueryFile(n,i),"");}
   else if(question.type!="settings"){if(!touched[n]&&question.importedMaterial!=null)PrepareImportedMaterial(n);if(!File.Exists(AnswerFile(n)))File.Copy(TemplateFile(n),AnswerFile(n));}
   touched[n]=true;
  }
 }
 /// <summary>
 /// Prepares the folder and dispatches by question type to a simulated dialog, the offline or
 /// bookmark browser, the database, an editor, the folder or an editing app.
 /// </summary>
 void OpenTask(int n)
 {
  Prepare(n);
  var question=questions[n];
  if(question.type=="settings"&&(question.module=="操作系统"||question.environment!=null))
  {
   if(question.environment=="edgePrivacy"||question.environment=="qualemex-edge")
   {
    using(var window=new EdgePrivacyWindow(question,Folder(n),answers[n],json))RunPracticeDialog(window,n);
   }
   else
   {
    // The window keeps its settings under bare keys; here they carry the folder prefix ResetTask drops.
    var prefix=Folder(n)+"/";var questionSettings=practiceSettings.Where(p=>p.Key.StartsWith(prefix,StringComparison.Ordinal)).ToDictionary(p=>p.Key.Substring(prefix.Length),p=>p.Value);
    using(var window=new WindowsTaskWindow(question,Folder(n),answers[n],json,questionSettings))
    {
     // Saved answers are re-read first so the nested dialog starts from the latest settings file.
     window.OpenIPv4Properties=owner=>
     {
      RefreshSavedAnswers();
      using(var dialog=IPv4Window(n))
      {
       dialog.StartPosition=FormStartPosition.CenterParent;
       dialog.ShowDialog(owner);
      }
     };
     RunPracticeDialog(window,n);
    }
    foreach(var p in questionSettings)practiceSettings[prefix+p.Key]=p.Value;
   }
  }
  else if(question.type=="source"||question.type=="sourceFiles"||question.type=="sourceWeb")OpenImportedQuestion(n);
  else if(question.bookmark!=null)OpenBookmarkExercise(n);
  else if(question.type=="mysql")OpenDatabase(n);
  else if(question.type=="python")OpenProgrammingTask(n);
  else if(question.type=="files"){OpenTaskFolder(n);ShowTaskPrompt(n);}
  else if(question.type=="mail")
  {
   using(var window=MailboxWindow(n))RunPracticeDialog(window,n);
  }
  else if(question.type=="settings"||question.type=="sql")
  {
   using(var window=question.type=="settings"?SettingsWindow(n):SqlWindow(n))
   {
    window.StartPosition=FormStartPosition.CenterParent;
    window.ShowDialog(this);
   }
   RefreshSavedAnswers();UpdateCard();
  }
  else
  {
   var app=question.type=="docx"?ExamApps.Word:question.type=="xlsx"?ExamApps.Excel:question.type=="pptx"?ExamApps.Slides:ExamApps.Photoshop;
   if(app==null)throw new IOException("找不到本题所需的编辑软件，请检查 WPS 或 Photoshop 的安装。");
   Process.Start(app,"\""+AnswerFile(n)+"\"");ShowTaskPrompt(n);
  }
 }
 /// <summary>
 /// While the prompt is visible every move or resize updates taskPromptPlacement, which the next
 /// prompt reuses.
 /// </summary>
 TaskPromptWindow CreateTaskPrompt(int n,string instructions,Action answer)
 {
  var question=questions[n];
  var prompt=new TaskPromptWindow(questionCaptions[n],question,clock.Text,Folder(n),
   instructions,answer,()=>OpenTaskFolder(n),taskPromptPlacement,Screen.FromControl(this));
  EventHandler keepLocation=(sender,e)=>{if(prompt.Visible)taskPromptPlacement=prompt.ExpandedBounds;};
  prompt.LocationChanged+=keepLocation;
  prompt.SizeChanged+=keepLocation;
  return prompt;
 }
 /// <summary>
 /// Hides the paper during the modal task window, also when it was already hidden for an external
 /// task; clearing that flag keeps RestorePaperFromExternalTask from showing it mid-dialog.
 /// </summary>
 void RunPracticeDialog(Form window,int n)
 {
  CloseTaskPrompt(false);
  bool hidePaper=Visible||paperHiddenForExternalTask;paperHiddenForExternalTask=false;
  modal=true;
  try{if(hidePaper)Hide();
   window.Shown+=(sender,e)=>
   {
    // The prompt is created after the task window appears and is owned by it; its return action
    // closes the task window.
    var prompt=CreateTaskPrompt(n,null,()=>window.Activate());
    taskPrompt=prompt;prompt.ReturnToPaper+=window.Close;
    prompt.FormClosed+=(promptSender,promptEvent)=>{if(taskPrompt==prompt)taskPrompt=null;};
    prompt.Show(window);
   };window.ShowDialog(this);
   RefreshSavedAnswers();UpdateCard();
  }
  finally
  {CloseTaskPrompt(true);modal=false;if(hidePaper&&!IsDisposed&&!Disposing){Show();Activate();}}
 }
 /// <summary>
 /// A question with five steps uses the array sample, others the single-number sample; paper
 /// materials supply the runner when present, otherwise a default runner is written once.
 /// </summary>
 void OpenProgrammingTask(int n)
 {
  bool python=usePython[n];string language=python?"PyCharm":"Dev-C++";
  string editor=python?ExamApps.PyCharm:ExamApps.DevCpp;
  if(editor==null)throw new IOException("没有找到 "+language+"。请安装配套环境后重新打开本题。");
  string folder=Folder(n);bool wide=questions[n].steps.Length==5;
  if(selectedPaper.Materials!=null)
  {
   string name=python?"run_sample.py":"run_sample.c";var source=Path.Combine(MaterialRoot,(n+1).ToString(),name);var destination=Path.Combine(folder,name);
   if(!File.Exists(destination))File.Copy(source,destination);
  }
  if(python)
  {
   // Wide: solve([3, 0, -1, 8]) expected 2; otherwise solve(10) expected 30, the same values as
   // the C runner.
   string sampleArgs=wide?"[3, 0, -1, 8]":"10",expected=wide?"2":"30";
   string runner=Path.Combine(folder,"run_sample.py");
   if(!File.Exists(runner))File.WriteAllText(runner,"from answer import solve\r\n\r\nif __name__ == \"__main__\":\r\n    print(solve("+sampleArgs+"), \"(expected "+expected+")\")\r\n");
   Process.Start(editor,"\""+folder+"\" \""+CodeFile(n)+"\"");
  }
  else
  {
   string runner=Path.Combine(folder,"run_sample.c");
   if(!File.Exists(runner))File.WriteAllText(runner,wide?"#include <stdio.h>\r\nint solve(int values[], int n);\r\nint main(void) {\r\n    int values[] = {3, 0, -1, 8};\r\n    printf(\"%d (expected 2)\\n\", solve(values, 4));\r\n    return 0;\r\n}\r\n":"#include <stdio.h>\r\nint solve(int n);\r\nint main(void) {\r\n    printf(\"%d (expected 30)\\n\", solve(10));\r\n    return 0;\r\n}\r\n");
   string project=Path.Combine(folder,"Practice.dev");
   // Project and layout files are written only when absent, so changes made in the editor are
   // kept.
   if(!File.Exists(project))File.WriteAllText(project,"[Project]\r\nFileName=Practice.dev\r\nName=Practice\r\nType=1\r\nVer=2\r\nIsCpp=0\r\nCompilerSet=0\r\nUnitCount=2\r\n\r\n[Unit1]\r\nFileName=answer.c\r\nCompileCpp=0\r\nCompile=1\r\nLink=1\r\nPriority=1000\r\n\r\n[Unit2]\r\nFileName=run_sample.c\r\nCompileCpp=0\r\nCompile=1\r\nLink=1\r\nPriority=1000\r\n");
   string layout=Path.Combine(folder,"Practice.layout");
   if(!File.Exists(layout))File.WriteAllText(layout,"[Editors]\r\nOrder=0\r\nFocused=0\r\n[Editor_0]\r\nCursorCol=1\r\nCursorRow=1\r\nTopLine=1\r\nLeftChar=1\r\n");
   Process.Start(editor,"\""+project+"\"");
  }
  ShowTaskPrompt(n,python?"在 PyCharm 中编辑 answer.py。右键 run_sample.py，选择运行样例。":"在 Dev-C++ 工程中编辑 answer.c。完成后按 F11 编译并运行样例。");
 }
 void OpenTaskFolder(int n){Process.Start("explorer.exe","\""+Folder(n)+"\"");}
 /// <summary>
 /// Only one visible prompt exists at a time; its closing restores the paper and re-reads saved
 /// work unless the attempt is ending.
 /// </summary>
 void ShowTaskPrompt(int n,string instructions=null)
 {
  // 题目要求需能就地回看；重复打开文件夹按钮只复用同一个提示。
  if(taskPrompt!=null&&!taskPrompt.IsDisposed&&taskPrompt.Visible)return;
  CloseTaskPrompt(false);
  var prompt=CreateTaskPrompt(n,instructions,()=>OpenTask(n));
  prompt.FormClosed+=(sender,e)=>
  {
   // A prompt that was replaced or cleared by CloseTaskPrompt no longer matches taskPrompt, so it
   // skips the restore and refresh.
   if(taskPrompt!=prompt)return;
   taskPrompt=null;RestorePaperFromExternalTask();
   if(!IsDisposed&&!Disposing&&!grading&&!submitted){RefreshSavedAnswers();UpdateCard();}
  };
  prompt.ReturnToPaper+=prompt.Close;
  taskPrompt=prompt;
  try{prompt.Show();}
  catch{CloseTaskPrompt(true);throw;}
  // 答题工具和文件夹必须位于原卷前面；客户端隐藏自身，避免覆盖外部任务窗口。
  if(Visible){paperHiddenForExternalTask=true;Hide();}
 }
 /// <summary>
 /// The flag is cleared before the other checks, so the paper is restored at most once per hiding.
 /// </summary>
 void RestorePaperFromExternalTask()
 {
  if(!paperHiddenForExternalTask)return;
  paperHiddenForExternalTask=false;
  if(IsDisposed||Disposing||grading||submitted)return;
  if(WindowState==FormWindowState.Minimized)WindowState=FormWindowState.Normal;
  Show();Activate();
 }
 void CloseTaskPrompt(bool restorePaper=true)
 {
  // Clearing the field before Close stops the prompt's FormClosed handler from restoring the
  // paper; the restorePaper argument decides instead.
  var prompt=taskPrompt;taskPrompt=null;
  if(prompt!=null&&!prompt.IsDisposed)prompt.Close();
  // 切题时即使没有关闭正在使用的外部 GUI 工具，也不能残留隐藏主窗体。
  if(restorePaper)RestorePaperFromExternalTask();
 }
 /// <summary>
 /// One row per step: a drop-down when options exist, a text box otherwise; OK writes the texts in
 /// step order to 设置.json, which RefreshSavedAnswers reads back.
 /// </summary>
 Form SettingsWindow(int n)
 {
  var q=questions[n];
  if(settingNames[n-50]=="Internet 协议版本 4 属性")return IPv4Window(n);
  var form=new Form{Text=settingNames[n-50]+"（模拟环境）",Size=new Size(630,395),MinimumSize=new Size(560,380),Font=new Font("Microsoft YaHei",10)};
  var table=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=2,Padding=new Padding(18,12,18,8),AutoScroll=true};
  table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,145));table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100));
  var fields=new Control[q.steps.Length];
  for(int i=0;i<fields.Length;i++)
  {
   var step=q.steps[i];Control value;
   if(step.options!=null)
   {
    // A saved value not among the options gives index -1, leaving the drop-down empty with text
    // "".
    var combo=new ComboBox{DropDownStyle=ComboBoxStyle.DropDownList};combo.Items.AddRange(step.options);combo.SelectedIndex=combo.FindStringExact(answers[n][i]??"");value=combo;
   }
   else value=new TextBox{Text=answers[n][i]};
   fields[i]=value;value.AccessibleName=step.label;value.Dock=DockStyle.Top;
   table.RowStyles.Add(new RowStyle(SizeType.Absolute,45));
   table.Controls.Add(new Label{Text=step.label,AutoSize=true,Anchor=AnchorStyles.Left},0,i);table.Controls.Add(value,1,i);
  }
  var buttons=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=52,FlowDirection=FlowDirection.RightToLeft,Padding=new Padding(6)};
  var cancel=new Button{Text="取消",DialogResult=DialogResult.Cancel};var ok=new Button{Text="确定"};
  ok.Click+=(sender,e)=>
  {
   File.WriteAllText(Path.Combine(Folder(n),"设置.json"),json.Serialize(fields.Select(x=>x.Text).ToArray()));
   form.DialogResult=DialogResult.OK;
  };
  buttons.Controls.Add(cancel);buttons.Controls.Add(ok);
  form.Controls.Add(table);form.Controls.Add(buttons);form.CancelButton=cancel;form.AcceptButton=ok;
  return form;
 }
 Form SqlWindow(int n)
 {
  var q=questions[n];
  var form=new Form{Text="数据库查询 · SQLite 练习库",Size=new Size(810,570),MinimumSize=new Size(600,400),Font=new Font("Microsoft YaHei",10),KeyPreview=true};
  var notes=new Label{Dock=DockStyle.Top,Height=65,Padding=new Padding(8)};
  // originals tracks the last saved text of each tab so save writes only changed files and closing
  // can warn about edits.
  var tabs=new TabControl{Dock=DockStyle.Fill};int count=q.steps.Length;var editors=new TextBox[count];var paths=new string[count];var originals=new string[count];
  for(int i=0;i<count;i++)
  {
   paths[i]=QueryFile(n,i);originals[i]=File.ReadAllText(paths[i]);
   var page=new TabPage(Path.GetFileName(paths[i]));tabs.TabPages.Add(page);
   // Line endings are normalized for the text box; MaxLength 8<<10 is 8192 characters.
   var editor=new TextBox{Dock=DockStyle.Fill,Multiline=true,AcceptsTab=true,AcceptsReturn=true,WordWrap=false,ScrollBars=ScrollBars.Both,MaxLength=8<<10,Font=new Font("Consolas",12),Text=originals[i].Replace("\r\n","\n").Replace("\n",Environment.NewLine)};
   // originals is reset to the normalized text so line-ending conversion alone is not treated as
   // an edit.
   editors[i]=editor;originals[i]=editor.Text;page.Controls.Add(editor);
  }
  Action explain=()=>{notes.Text=q.steps[tabs.SelectedIndex].label+"\nrecords(id, team, score)\u3000样例数据：(1, A, 80)、(2, B, 76)、(3, A, 91)。";};
  tabs.SelectedIndexChanged+=(sender,e)=>explain();explain();
  var output=new TextBox{Dock=DockStyle.Bottom,Height=74,Multiline=true,ReadOnly=true,ScrollBars=ScrollBars.Vertical};
  var tools=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=46};
  Action save=()=>
  {
   for(int i=0;i<count;i++)if(editors[i].Text!=originals[i]){File.WriteAllText(paths[i],editors[i].Text,new UTF8Encoding(false));originals[i]=editors[i].Text;}
   output.Text="已保存到试题文件夹。";
  };
  var saveButton=new Button{Text="保存",Width=90};saveButton.Click+=(sender,e)=>save();
  var run=new Button{Text="执行查询",Width=110};run.Click+=(sender,e)=>
  {
   try
   {
    // 运行前先保存当前编辑器，确保考生点选的文件与结果一致。
    save();
    string file=paths[tabs.SelectedIndex];
    // The sample runner gets the saved query file and the number of steps, and has 6 seconds
    // before it is killed.
    var startInfo=new ProcessStartInfo(Path.Combine(root,"runtime","python.exe"),"-B \""+Path.Combine(root,"运行样例.py")+"\" \""+file+"\" "+q.steps.Length)
    {UseShellExecute=false,CreateNoWindow=true,RedirectStandardOutput=true,StandardOutputEncoding=Encoding.UTF8};
    using(var process=Process.Start(startInfo))
    {
     // Output is read asynchronously before waiting, so a full pipe cannot stall the child
     // process.
     var stdout=process.StandardOutput.ReadToEndAsync();
     if(!process.WaitForExit(6000)){process.Kill();output.Text="运行超时";}
     else output.Text=stdout.Result.Trim().Replace("\n",Environment.NewLine);
    }
   }
   catch(Exception ex){output.Text=ex.Message;}
  };
  var close=new Button{Text="关闭",Width=90};close.Click+=(sender,e)=>form.Close();
  tools.Controls.AddRange(new Control[]{saveButton,run,close});
  form.Controls.Add(tabs);form.Controls.Add(notes);form.Controls.Add(output);form.Controls.Add(tools);
  form.KeyDown+=(sender,e)=>{if(e.Control&&e.KeyCode==Keys.S){save();e.SuppressKeyPress=true;}};
  // With unsaved edits: Yes saves, No discards, Cancel keeps the window open.
  form.FormClosing+=(sender,e)=>
  {
   if(editors.Where((ed,i)=>ed.Text!=originals[i]).Any())
   {
    var result=MessageBox.Show(form,"保存本次修改？","关闭作答窗口",MessageBoxButtons.YesNoCancel);
    if(result==DialogResult.Cancel)e.Cancel=true;if(result==DialogResult.Yes)save();
   }
  };
  return form;
 }
 Form MailboxWindow(int n)
 {
  var folder=Folder(n);var webMail=questions[n].environment=="qualemex-mail";
  return new PracticeMailbox(folder,box=>ReadMailboxFolder(root,folder,box),webMail);
 }
 /// <summary>
 /// Runs the script for one mailbox folder; a nonzero exit becomes IOException, otherwise stdout is
 /// parsed as a JSON array of messages.
 /// </summary>
 static PracticeMailbox.Message[]ReadMailboxFolder(string root,string folder,string box)
 {
  var startInfo=new ProcessStartInfo(Path.Combine(root,"runtime","python.exe"),"-B \""+Path.Combine(root,"实操判分.py")+"\" \""+folder+"\" \""+box+"\"")
  {UseShellExecute=false,CreateNoWindow=true,RedirectStandardOutput=true};
  // ReadToEnd before WaitForExit drains the pipe so the script cannot block on a full buffer.
  using(var process=Process.Start(startInfo)){string value=process.StandardOutput.ReadToEnd();process.WaitForExit();
   if(process.ExitCode!=0)throw new IOException("读取邮箱失败。");
   return new JavaScriptSerializer().Deserialize<PracticeMailbox.Message[]>(value);}
 }
 /// <summary>
 /// The "adapter" environment edits seven fields on an alternate-configuration tab; otherwise the
 /// general tab has three IP fields and one DNS field. The first four values always go to 设置.json.
 /// </summary>
 Form IPv4Window(int n)
 {
  var tabs=new TabControl{Bounds=new Rectangle(10,10,455,429)};
  var general=new TabPage("常规");tabs.TabPages.Add(general);
  var form=new Form{Text="Internet 协议版本 4 (TCP/IPv4) 属性 · 模拟网卡",ClientSize=new Size(475,490),FormBorderStyle=FormBorderStyle.FixedDialog,MaximizeBox=false,MinimizeBox=false,Font=new Font("Microsoft YaHei",10)};
  form.Controls.Add(tabs);
  bool alternate=questions[n].environment=="adapter";
  RadioButton custom=null;bool manualRequired=alternate;Panel fieldsPage=general;
  string extraFile=Path.Combine(Folder(n),"备用网络参数.txt");
  var extra=File.Exists(extraFile)?File.ReadAllLines(extraFile):new string[0];
  if(alternate)
  {
   var autoIP=new RadioButton{Text="自动获得 IP 地址",Bounds=new Rectangle(18,30,330,28),Checked=true};
   var autoDns=new CheckBox{Text="自动获得 DNS 服务器地址",Bounds=new Rectangle(18,91,330,28),Checked=true,AutoCheck=false};
   general.Controls.Add(autoIP);general.Controls.Add(autoDns);
   // 真实 Windows 的备用配置是独立标签页，而不是“常规”里的 DHCP 分支。
   var alternatePage=new TabPage("备用配置");tabs.TabPages.Add(alternatePage);
   var autoPrivateIP=new RadioButton{Text="自动专用 IP 地址",Bounds=new Rectangle(14,12,300,25)};
   custom=new RadioButton{Text="用户配置",Bounds=new Rectangle(14,44,300,25)};
   alternatePage.Controls.Add(autoPrivateIP);alternatePage.Controls.Add(custom);
   fieldsPage=new Panel{Bounds=new Rectangle(12,82,415,305)};alternatePage.Controls.Add(fieldsPage);
   autoPrivateIP.Checked=true;
   custom.CheckedChanged+=(sender,e)=>
   {
    fieldsPage.Enabled=custom.Checked;
    manualRequired=custom.Checked;
   };
   // User configuration starts selected when any saved value exists in either file.
   custom.Checked=answers[n].Any(v=>!string.IsNullOrEmpty(v))||extra.Any(v=>!string.IsNullOrEmpty(v));
   manualRequired=custom.Checked;fieldsPage.Enabled=custom.Checked;
  }
  var inputs=new Control[alternate?7:4];RadioButton ipManual=null,dnsManual=null;
  if(alternate)
  {
   string[] names={"IP 地址","子网掩码","默认网关","首选 DNS","备用 DNS","首选 WINS","备用 WINS"};
   string[] labels={"IP 地址(I)","子网掩码(U)","默认网关(D)","首选 DNS 服务器(P)","备用 DNS 服务器(A)","首选 WINS 服务器(W)","备用 WINS 服务器(N)"};
   for(int i=0;i<names.Length;i++)
   {
    // Rows are 36 pixels apart with 9 extra after the third and fifth field; e.g. i=5 gives
    // 4+180+18=202.
    int y=4+i*36+(i>=3?9:0)+(i>=5?9:0);
    fieldsPage.Controls.Add(new Label{Text=labels[i]+"：",Bounds=new Rectangle(10,y+3,171,27)});
    inputs[i]=new IPv4AddressBox{AccessibleName=names[i],Bounds=new Rectangle(187,y,195,26),
     Text=i<4?answers[n][i]:(extra.ElementAtOrDefault(i-4)??"")};
    fieldsPage.Controls.Add(inputs[i]);
   }
  }
  else
  {
   ipManual=AddressGroup(general,inputs,0,3,10,"IP 地址","使用下面的 IP 地址",new[]{"IP 地址","子网掩码","默认网关"},answers[n]);
   dnsManual=AddressGroup(general,inputs,3,1,207,"DNS 服务器地址","使用下面的 DNS 服务器地址",new[]{"首选 DNS 服务器"},answers[n]);
  }
  var ok=new Button{Text="确定",Bounds=new Rectangle(276,449,84,32)};
  var cancel=new Button{Text="取消",Bounds=new Rectangle(371,449,84,32),DialogResult=DialogResult.Cancel};
  ok.Click+=(sender,e)=>
  {
   string[] values=new string[inputs.Length];
   for(int i=0;i<values.Length;i++)
   {
    values[i]="";
    // Fields outside the active manual mode stay "": the alternate tab follows manualRequired,
    // index 3 the DNS choice, the rest the IP choice.
    if(!(alternate?manualRequired:i==3?dnsManual.Checked:ipManual.Checked))continue;
    string text=inputs[i].Text.Trim();
    // From index 2 on a field may be left blank; IP address and subnet mask must be filled.
    if(text==""&&i>=2)continue;
    var parts=text.Split('.');
    if(parts.Length!=4||parts.Any(part=>part.Length==0||part.Any(c=>c<'0'||c>'9')||!byte.TryParse(part,out byte octet)))
    {MessageBox.Show(form,"请输入四段十进制 IPv4 地址。",inputs[i].AccessibleName);inputs[i].Focus();return;}
    values[i]=string.Join(".",parts.Select(part=>byte.Parse(part).ToString()));
   }
   // Values after the fourth (alternate DNS and both WINS fields) go to the extra text file, one
   // per line.
   if(alternate)File.WriteAllLines(extraFile,values.Skip(4));
   File.WriteAllText(Path.Combine(Folder(n),"设置.json"),json.Serialize(values.Take(4).ToArray()));
   form.DialogResult=DialogResult.OK;
  };
  form.Controls.Add(ok);form.Controls.Add(cancel);form.AcceptButton=ok;form.CancelButton=cancel;
  return form;
 }
 /// <summary>
 /// Both radios share one panel, so choosing one clears the other; manual starts checked when any
 /// stored value in its range is non-blank, and the returned radio tells the OK handler which
 /// fields count.
 /// </summary>
 static RadioButton AddressGroup(Control owner,Control[]fields,int start,int count,int y,string category,string manualLabel,string[]names,string[]values)
 {
  var panel=new Panel{Bounds=new Rectangle(12,y,413,65+count*38)};
  var auto=new RadioButton{Text="自动获得 "+category,Bounds=new Rectangle(0,0,355,25)};
  var manual=new RadioButton{Text=manualLabel+"：",Bounds=new Rectangle(0,30,355,25)};
  owner.Controls.Add(panel);panel.Controls.Add(auto);panel.Controls.Add(manual);
  for(int i=0;i<count;i++)
  {
   var box=new TextBox{Bounds=new Rectangle(175,62+i*37,195,29),AccessibleName=names[i],
    Text=values[start+i],MaxLength=15};
   panel.Controls.Add(new Label{Text=names[i]+"：",Bounds=new Rectangle(25,65+i*37,145,26)});
   panel.Controls.Add(box);fields[start+i]=box;
  }
  Action update=()=>{for(int i=0;i<count;i++)fields[start+i].Enabled=manual.Checked;};
  manual.CheckedChanged+=(sender,e)=>update();
  manual.Checked=values.Skip(start).Take(count).Any(v=>!string.IsNullOrWhiteSpace(v));
  auto.Checked=!manual.Checked;update();
  return manual;
 }
}
