using System;
using System.Collections.Generic;
using CPF;
using CPF.Controls;
using GALREDEX.ClientLinux.Controls.ChatBox;
using GALREDEX.ClientLinux.Tools;
using GALREDEX.LinuxCore;
using Newtonsoft.Json;
using SOLTADEX.Passive;
using Telrorix.ChatRendering;

namespace GALREDEX.ClientLinux
{
    /// <summary>
    /// The room's text chat beside the video: the messages (drawn by the chat renderer), the
    /// emotions to pick, the input box and the send button. A message goes to the room as a
    /// TextMsg customised message holding a ChatMessageRecord in JSON.
    /// </summary>
    public class TextChatContainer : Control
    {
        private ChatBox chatBox;
        private WrapPanel emotionPanel;
        private TextBox inputBox;
        private IChatRender chatRender;
        private IMultimediaManager multimediaManager;
        private string roomId;

        protected override void InitializeComponent()
        {
            Width = 300;
            Height = "100%";
            Background = CPF.Drawing.Color.White;
            Children.Add(new Grid
            {
                Size = SizeField.Fill,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                Children =
                {
                    new ChatBox { Name = "chatBox", PresenterFor = this, Width = 300, Height = 520, Attacheds = { { Grid.RowIndex, 0 } } },
                    new WrapPanel { Name = "emotionPanel", PresenterFor = this, Width = 300, Attacheds = { { Grid.RowIndex, 1 } } },
                    new TextBox { Name = "inputBox", PresenterFor = this, Width = 300, Height = 80, Attacheds = { { Grid.RowIndex, 2 } } },
                    new Button
                    {
                        Name = "sendButton",
                        PresenterFor = this,
                        Content = "发送",
                        Width = 65,
                        Height = 30,
                        MarginRight = 5,
                        Commands = { { nameof(MouseDown), (s, e) => SendMessage() } },
                        Attacheds = { { Grid.RowIndex, 3 } },
                    },
                },
            });
            if (!DesignMode)
            {
                chatBox = FindPresenterByName<ChatBox>("chatBox");
                emotionPanel = FindPresenterByName<WrapPanel>("emotionPanel");
                inputBox = FindPresenterByName<TextBox>("inputBox");
            }
        }

        public void Initialize(string _roomId, IMultimediaManager _multimediaManager)
        {
            this.roomId = _roomId;
            this.multimediaManager = _multimediaManager;
            RenderDataProvider provider = new RenderDataProvider();
            this.chatRender = ChatRenderFactory.CreateChatRender(new CpfRender(provider.GetEmotions()), provider, this.chatBox, this.multimediaManager.CurrentUserID, this.roomId, true);
            this.chatBox.SetChatRender(this.chatRender);

            // A picked emotion goes into the input box as its code, e.g. [003].
            foreach (KeyValuePair<int, object> emotion in provider.GetEmotions())
            {
                string code = "[" + emotion.Key.ToString().PadLeft(3, '0') + "]";
                this.emotionPanel.Children.Add(new Picture
                {
                    Source = emotion.Value,
                    Width = 24,
                    Height = 24,
                    ToolTip = code,
                    Commands = { { nameof(MouseDown), (s, e) => this.inputBox.Text += code } },
                });
            }
        }

        public ChatBox ChatBox
        {
            get { return this.chatBox; }
        }

        public TextBox InputBox
        {
            get { return this.inputBox; }
        }

        public WrapPanel EmotionPanel
        {
            get { return this.emotionPanel; }
        }

        public IChatRender ChatRender
        {
            get { return this.chatRender; }
        }

        public void AddSystemMessage(string msg)
        {
            this.chatRender.AddChatItemSystemMessage(msg);
        }

        /// <summary>
        /// Shows a text message received from the room (data is the sender's ChatMessageRecord).
        /// </summary>
        public void InsertMsg2ChatRoom(int chatType, byte[] data)
        {
            ChatMessageRecord record = JsonConvert.DeserializeObject<ChatMessageRecord>(System.Text.Encoding.UTF8.GetString(data));
            this.AddMessage(record);
        }

        private void SendMessage()
        {
            string text = this.inputBox.Text;
            if (string.IsNullOrWhiteSpace(text))
                return;
            ChatMessageRecord record = new ChatMessageRecord
            {
                Guid = Guid.NewGuid().ToString(),
                MessageTime = DateTime.Now,
                SpeakerID = this.multimediaManager.CurrentUserID,
                ListenerID = this.roomId,
                ChatMessageType = (int)CustomizedChatType.TextMsg,
                ContentStr = text,
            };
            byte[] data = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(record));
            // The server relays it to the others in the room; the sender shows it here.
            this.multimediaManager.SendCustomizedMessage(null, (int)CustomizedChatType.TextMsg, data, this.roomId);
            this.AddMessage(record);
            this.inputBox.Text = "";
        }

        private void AddMessage(ChatMessageRecord record)
        {
            this.chatRender.AddChatItemTime(record.MessageTime);
            this.chatRender.AddChatItemText(record.Guid, record.SpeakerID, record.ContentStr);
        }
    }
}
