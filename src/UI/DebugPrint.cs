/*
 * Writes trace messages tagged with the calling file's name and line number, but only once
 * enable() has been called; before that, print does nothing.
 */
using System;
using System.Diagnostics;

namespace VALVANIA.EC.UI
{
    public class DebugPrint
    {
        private Boolean m_isEnabled = false;

        public void enable()
        {
            m_isEnabled = true;
        }

        public void print(string strMessage)
        {
            if(m_isEnabled == true)
            {
                StackTrace st = new StackTrace(0, true);
                // Frame 0 is print itself, so frame 1 is its caller.
                StackFrame sf = st.GetFrame(1);

                string strClassFileName = sf.GetFileName() ?? String.Empty;
                // With no backslash, LastIndexOf gives -1 and the whole name is kept.
                strClassFileName = strClassFileName.Substring(strClassFileName.LastIndexOf("\\") + 1);
                
                string strDebugOut = "EC: " + strClassFileName + "(" + sf.GetFileLineNumber() + ") - " + strMessage;
                Trace.WriteLine(strDebugOut);
            }
        }
    }
}
