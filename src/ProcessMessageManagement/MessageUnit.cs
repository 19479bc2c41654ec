/*
 * Holds one inter-process message as either raw bytes or text, tagged with a MessageType that
 * decides how it travels. Binary content is carried as Base64 text: constructors given a string
 * with the Binary type decode it back to bytes, and GetMsg encodes the bytes again for sending.
 * Count gives the byte length declared for that text. JSON content comes from serializing an
 * object and is read back with GetObject, which returns the default value rather than throwing
 * when the type is not Json or parsing fails.
 */
using IxteRix.Common;
using Newtonsoft.Json;
using System;
using System.Text;

namespace IxteRix.ProcessMessageManagement
{
    public class MessageUnit
    {
        public MessageUnit(Byte[] buffer)
        {
            this.Buffer = buffer;
            this.MessageType = MessageType.Binary;
        }

        public MessageUnit(String text)
            : this(text, MessageType.Text)
        {
        }

        public MessageUnit(String text, MessageType messageType)
        {
            this.MessageType = messageType;
            if (messageType == MessageType.Binary)
            {
                // Text given with the Binary type must be valid Base64, for example "AQI=" decodes
                // to the bytes 1 and 2; otherwise FromBase64String throws.
                this.Buffer = Convert.FromBase64String(text);
            }
            else
            {
                this.Text = text;
            }
        }

        /// <summary>
        /// Used on receipt. initLength keeps the byte count the sender declared, and it is stored
        /// only for non-binary payloads.
        /// </summary>
        public MessageUnit(String text, MessageType messageType, int initLength) 
        {
            this.MessageType = messageType;
            if (messageType == MessageType.Binary)
            {
                this.Buffer = Convert.FromBase64String(text);
            }
            else
            {
                this.Text = text;
                this.InitLength = initLength;
            }
        }

        public MessageUnit(Object obj, MessageType messageType)
        {
            this.MessageType = messageType;
            switch (messageType)
            {
                case MessageType.Text:
                    this.Text = obj.ToString();
                    break;
                case MessageType.Binary:
                    // The object path has no binary form, so Binary is refused here; only the
                    // byte-array constructor produces Binary units.
                    throw new Exception("messageType is wrong!");
                case MessageType.Json:
                    this.Text = JsonConvert.SerializeObject(obj);
                    break;
                default:
                    break;
            }
        }

        public Byte[] Buffer { get; set; }

        public String Text { get; set; }

        /// <summary>
        /// Stays 0 for units built by the other constructors and for Binary receipts.
        /// </summary>
        public int InitLength { get; set; }

        public Int64 Count
        {
            get
            {
                // This value is placed in cbData when sending: the bytes of the ANSI string that
                // GetMsg gives, as StringToHGlobalAnsi writes it, with its terminating null, so
                // "abc" counts 4.
                if (this.MessageType == MessageType.Binary)
                {
                    // Binary units travel as Base64 text, so two bytes become "AQI=" and count 4 +
                    // 1 = 5.
                    return Convert.ToBase64String(Buffer).Length + 1;
                }
                else
                {
                    return System.Text.Encoding.Default.GetByteCount(Text) + 1;
                }
            }
        }

        public MessageType MessageType { get; set; }

        public IntPtr Target { get; set; }

        public IntPtr Sender { get; set; }

        public IntPtr WParam { get; internal set; }

        internal String GetMsg()
        {
            switch (this.MessageType)
            {
                case MessageType.Text:
                    return Text;
                case MessageType.Binary:
                    return Convert.ToBase64String(Buffer);
                case MessageType.Json:
                    return Text;
                default:
                    // Any other type sends an empty string.
                    return String.Empty;
            }
        }

        public T GetObject<T>()
        {
            try
            {
                return this.MessageType == MessageType.Json ? JsonConvert.DeserializeObject<T>(this.Text) : default(T);
            }
            catch (Exception ex)
            {
            }
            return default(T);
        }

        public object GetObject()
        {
            try
            {
                return this.MessageType == MessageType.Json ? JsonConvert.DeserializeObject(this.Text) : null;
            }
            catch (Exception ex)
            {
            }
            return null;
        }
    }
}
