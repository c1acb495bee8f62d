/*
 * Parameterless notification delegate and a callback interface for begin, end and status change,
 * with a target Control.
 */
using System.Windows.Forms;

namespace PlcKit
{
    public delegate void NotificationDelegate();
    
    public interface IPlcDelegate
    {
		void WillBegin();

        void DidEnd();

        void DidChangeStatus();

        Control target
        {
            get;
        }
    }
}
