using System;
using System.IO;


namespace Fennedor.Common.Util
{
  /// <summary>
  /// A Conslole writer but writing to the console output and a textfile.
  /// </summary>
  public class CombinedWriter : StreamWriter {

    private TextWriter console; 

    /// <summary>
    /// The base class opens the file at path; with append true, existing content is kept.
    /// </summary>
    public CombinedWriter(String path, Boolean append, TextWriter consoleout) : base(path,append) {
        this.console = consoleout;
        // Each line reaches the file as soon as it is written.
        AutoFlush = true;
    }

    public override void Write(string value){
      console.Write(value);
      base.Write(value);
    }

    public override void WriteLine() {
      console.WriteLine();
    }

    public override void WriteLine(string value){
        console.WriteLine(value);
      // Empty lines go only to the console; other lines go to both. The file copy is written
      // through base.Write, which does not come back to Write above on any runtime.
      if( value != "" ){
            base.Write(value + NewLine);    
      }
    }
    public  void Dispose()
    {
          base.Dispose();
    }


  }
}
