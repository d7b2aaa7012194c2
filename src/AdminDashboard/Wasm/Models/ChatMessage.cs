/*
 * Carries one chat entry: the sender's user name and the text.
 */
using MudBlazor;

namespace AdminDashboard.Wasm.Models
{
    public class ChatMessage
    {
        public string UserName { get; set; }
        public string Message { get; set; }
    }
}
