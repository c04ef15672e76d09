// Stand-in for WPF's PresentationFramework, which Mono does not have: the task worker is headless,
// so the message box prints its text.
using System;

namespace System.Windows
{
    public static class MessageBox
    {
        public static void Show(string messageBoxText)
        {
            Console.WriteLine(messageBoxText);
        }
    }
}
