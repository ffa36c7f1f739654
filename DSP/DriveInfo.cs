/*
 * One drive on the data security page: its disk index, model name and last data security status.
 * StringUtil turns a text into Message items, one per line, for the description list.
 */
using System;
using System.Collections.ObjectModel;

namespace DSP
{
    public class DriveInfo
    {
        public uint Index { get; set; }
        public string ModelName { get; set; }
        public DSMsg.DSFeatMsg.DATA_SECURITY_RESULT_VAL State { get; set; }
    }

    public class Message
    {
        public string Text { get; set; }
    }

    public static class StringUtil
    {
        public static ObservableCollection<Message> SplitStringAsMsgList(string text)
        {
            ObservableCollection<Message> messages = new ObservableCollection<Message>();
            SplitStringAddToCollection(text, messages);
            return messages;
        }

        /// <summary>
        /// Adds a Message for each non-empty line of text.
        /// </summary>
        public static void SplitStringAddToCollection(string text, ObservableCollection<Message> messages)
        {
            foreach (string line in text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                messages.Add(new Message { Text = line });
            }
        }
    }
}
