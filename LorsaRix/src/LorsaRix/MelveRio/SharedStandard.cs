/*
 * Defines alert categories and the callback signatures for showing a message box, either
 * synchronously or asynchronously.
 */
using System.Threading.Tasks;

namespace LorsaRix.MelveRio
{
  public enum AlertTypes
  {
    INFO,
    WARNING,
    ERROR,
    DEBUG,
    QUESTION
  }

  public delegate bool MsgBoxDelegate(string text, string title, AlertTypes aType);

  public delegate Task MsgBoxDelegateAsync(string text, string title);

}
