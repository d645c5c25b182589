/*
 * Builds JavaScript calls and runs them in the program's browser forms, meaning the main form and
 * the forms in the shared dicForms dictionary. TransferStr escapes an argument so it can sit
 * inside a single-quoted JavaScript string. ExecuteFunc passes a name and an argument through the
 * page function onTaskTransfer. ExecuteFormJs calls a named page function directly on the chosen
 * forms. Both methods reach every form when no target is given.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BaseControl
{
    public static class BaseFuncHandler
    {
        public static string TransferStr(this string str)
        {
            // Backslashes are doubled first so the backslashes added by the later replacements are
            // not doubled again; for example a'b becomes a\'b, and a line break becomes the two
            // characters \n.
            return str.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        public static void ExecuteFunc(string funName, string funArg = "\"\"",BaseNanUI baseUI=null)
        {
            funArg = TransferStr(funArg ?? "");

            // An empty argument becomes two double-quote characters, so the call reads
            // onTaskTransfer('name','""').
            if (String.IsNullOrEmpty(funArg))
            {
                funArg = "\"\"";
            }
            Action<BaseNanUI> act= (frm) =>
            {
                frm.ExecuteJavascript("onTaskTransfer('" + funName + "','" + funArg + "')");
            };
            if (baseUI != null)
            {
                act(baseUI);
            }
            else
            {
                act(BaseData.SingleForm.MainFrom as BaseNanUI);
                foreach (var item in BaseData.SingleForm.dicForms)
                {
                    act(item.Value as BaseNanUI);
                }
            }
        }

        public static void ExecuteFormJs(string funName, string funArg, List<string> listFrmName)
        {
            funArg = TransferStr(funArg ?? "");
            Func<string,BaseNanUI> GetUI = (frmName) =>
            {
                BaseNanUI baseUI = null;
                if (!String.IsNullOrWhiteSpace(frmName))
                {

                    // The name main in any letter case selects the main form; other names must
                    // match a dicForms key exactly, and unknown or blank names yield null and are
                    // skipped.
                    if (frmName.ToLower().Equals("main"))
                    {
                        baseUI = BaseData.SingleForm.MainFrom as BaseNanUI;
                    }
                    else
                    {
                        if (BaseData.SingleForm.dicForms.ContainsKey(frmName))
                        {
                            baseUI = BaseData.SingleForm.dicForms[frmName] as BaseNanUI;
                        }
                    }
                }

                return baseUI;
            };
            Action<BaseNanUI> act = (frm) =>
                      {
                          if (!String.IsNullOrWhiteSpace(funArg))
                          {
                              frm.ExecuteJavascript(funName + "('" + funArg + "')");
                          }
                          else
                          {
                              frm.ExecuteJavascript(funName + "()");
                          }
                      
            };
            // One blank name means every form; an empty list goes to the else branch and runs
            // nothing.
            if (listFrmName.Count == 1 && String.IsNullOrWhiteSpace(listFrmName[0]))
            {
                act(BaseData.SingleForm.MainFrom as BaseNanUI);
                foreach (var item in BaseData.SingleForm.dicForms)
                {
                    act(item.Value as BaseNanUI);
                }
            }
            else
            {
                foreach (var item in listFrmName)
                {
                    var frm = GetUI(item);
                    if (frm != null)
                    {
                        act(frm);
                    }
                }
            }
            
        }


    }
}
