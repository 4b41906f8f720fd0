/*
 * Exports a list of studies through IFeedbackUtils into two files in one folder, one for each
 * extension; Export only forwards to ExportImpl.
 */
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SimplesNet;
using System.Security.Cryptography;
using FeedbackCom;
using FeedbackCom.interop;
using ProductPathInfo;

namespace FeedbackCollector
{
    class StudyExporter
    {
      public static void Export(string _path,  List<string> _studies2export, IFeedbackUtils fbUtils)
        {
          ExportImpl(_path, _studies2export, fbUtils);
        }


        private static void ExportImpl(string _path, List<string> _studies2export, IFeedbackUtils fbUtils)
        {
            // _path is joined by plain concatenation, so it must end with a separator: "out\"
            // gives "out\studies.pla", while "out" gives "outstudies.pla".
            fbUtils.ExportStudies(_path + "studies.pla", _studies2export.ToArray());
            fbUtils.ExportStudies(_path + "studies.sef", _studies2export.ToArray());
        }
    }
}
