/*
 * Plain data holders for practice questions. A Question carries its subject, module, type, starter
 * material, file and web rules, and an array of Criterion steps, each worth points. MarkItem
 * records one graded step's possible and earned points with a note.
 */
using System.Linq;public class Criterion{public string key{get;set;}public string label{get;set;}public string initial{get;set;}public string review{get;set;}public string want{get;set;}public int points{get;set;}public string[] options{get;set;}}
public class FileRule{public string op{get;set;}public string path{get;set;}public string source{get;set;}public string value{get;set;}public string asset{get;set;}public string alternate{get;set;}}
public class Question{
 public int scorerVersion{get;set;}public string subject{get;set;}public string module{get;set;}public string title{get;set;}public string type{get;set;}public string importedMaterial{get;set;}public string primaryFile{get;set;}public string[] initialDirectories{get;set;}public string[] hiddenReadOnlyFiles{get;set;}public string starter{get;set;}public string cStarter{get;set;}public string mailFolder{get;set;}public int variantVersion{get;set;}public FileRule[] fileRules{get;set;}public FileRule[] webRules{get;set;}public bool wz2026{get;set;}public string environment{get;set;}public BookmarkExercise bookmark{get;set;}public string[] options{get;set;}public Criterion[] steps{get;set;}
 public string competency{get;set;}
 /// <summary>
 /// Sums the step points on each call; an empty steps array gives 0, and a null one makes Sum
 /// throw.
 /// </summary>
 public int Points{get{return steps.Sum(s=>s.points);}}
}
public class MarkItem{public string label{get;set;}public int possible{get;set;}public int earned{get;set;}public string note{get;set;}}
