/*
 * Sends one message within the thread named by threadId and returns the chat response.
 */
using System.Threading.Tasks;
using elvotor.Model;

namespace elvotor.Interfaces
{
    public interface IChatService
    {
        Task<StrainChatResponse> SendMessage(string message, string threadId);
    }
}
