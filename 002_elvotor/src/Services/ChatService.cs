/*
 * Sends the user's text and thread id as a JSON body with the fields input and threadId to the
 * recommendation link, and turns a successful reply into a StrainChatResponse.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using elvotor.AppConstants;
using elvotor.Interfaces;
using elvotor.Model;

namespace elvotor.Services
{
    public class ChatService : IChatService
    {
        public async Task<StrainChatResponse> SendMessage(string message, string threadId)
        {
            var content = new StringContent(JsonConvert.SerializeObject(new { input = message, threadId = threadId }), Encoding.UTF8, "application/json");

            // A new client is created and disposed on every call.
            using (HttpClient client = new HttpClient())
            {
                var response = await client.PostAsync(FirebaseConstants.StrainRecommendationLink, content);
                if (response.IsSuccessStatusCode)
                {
                    var responseText = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<StrainChatResponse>(responseText);
                }
                else
                {
                    // A non-success status only writes the body to the console and then returns
                    // null, so callers must check for null, while network failures from PostAsync
                    // are thrown.
                    var errorResponse = await response.Content.ReadAsStringAsync();
                    Console.WriteLine($"Error: {errorResponse}");
                }
            }
            return null;
        }
    }
}
