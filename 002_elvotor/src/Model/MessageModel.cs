/*
 * One message: its text, timestamp and sender uid.
 */
using System;

namespace elvotor.Model
{
    public class MessageModel
    {
        public string Message { get; set; }
        public DateTime Date { get; set; }
        public string SenderUID { get; set; }

    }
}
