/*
 * Models a comment read from JSON, together with view state for showing it in a threaded list. The
 * JSON fields carry the author, content, post and parent ids. The JsonIgnore members hold the
 * reply text, the reply box visibility and the child comments, so none of these go through
 * serialization. Commands toggle those flags through ObservableObject's SetProperty. The
 * reply-complete command hands the typed text and this comment's Id to App.HomePage over
 * MessagingCenter under "ReplySubmitted", and subscribers to that message do the posting.
 */
using TelleRo.Helpers;
using Xamarin.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace TelleRo.Models
{
    public class Comment : ObservableObject
    {
        [Newtonsoft.Json.JsonProperty("date_gmt")]
        public string DateGmt { get; set; }
        
        [Newtonsoft.Json.JsonProperty("author_name")]
        public string AuthorName { get; set; }

        [Newtonsoft.Json.JsonProperty("author")]
        public long Author { get; set; }

        [Newtonsoft.Json.JsonProperty("_links")]
        public Links Links { get; set; }

        [Newtonsoft.Json.JsonProperty("author_avatar_urls")]
        public AvatarUrls AuthorAvatarUrls { get; set; }

        [Newtonsoft.Json.JsonProperty("content")]
        public RenderedContent Content { get; set; }

        [Newtonsoft.Json.JsonProperty("author_url")]
        public string AuthorUrl { get; set; }
        
        [Newtonsoft.Json.JsonProperty("custom_pic")]
        public string CustomPic { get; set; }

        [Newtonsoft.Json.JsonProperty("date")]
        public string Date { get; set; }

        /// <summary>
        /// Holds the id of the comment this one answers; ReplyCompletedCommand sends this object's
        /// Id in that role for a new reply.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("parent")]
        public long Parent { get; set; }

        [Newtonsoft.Json.JsonProperty("link")]
        public string Link { get; set; }

        [Newtonsoft.Json.JsonProperty("id")]
        public long Id { get; set; }
        
        [Newtonsoft.Json.JsonProperty("meta")]
        public System.Collections.Generic.List<object> Meta { get; set; }

        [Newtonsoft.Json.JsonProperty("status")]
        public string Status { get; set; }

        [Newtonsoft.Json.JsonProperty("post")]
        public long Post { get; set; }

        [Newtonsoft.Json.JsonProperty("type")]
        public string Type { get; set; }

        private string _ReplyComment;
        [JsonIgnore]
        public string ReplyComment
        {
            get => _ReplyComment;
            set
            {
                SetProperty(ref _ReplyComment, value);
            }
        }

        private bool _IsReplyVisible;
        [JsonIgnore]
        public bool IsReplyVisible
        {
            get => _IsReplyVisible;
            set
            {
                SetProperty(ref _IsReplyVisible, value);
            }
        }
        
        /// <summary>
        /// Starts as an empty list, so ChildrensCount can read Count without a null check;
        /// assigning null would make both computed getters throw.
        /// </summary>
        List<Comment> _Childrens = new List<Comment>();
        [JsonIgnore]
        public List<Comment> Childrens { get => _Childrens; set => SetProperty(ref _Childrens, value); }

        /// <summary>
        /// True only while replies exist and are hidden. For example, 2 children with
        /// IsChildrenVisible false give true, and setting it to true flips this to false.
        /// </summary>
        public bool IsChildrenExist => ChildrensCount > 0 && !IsChildrenVisible;
        public int ChildrensCount => Childrens.Count;
        
        private bool _IsChildrenVisible;
        [JsonIgnore]
        public bool IsChildrenVisible 
        {
            get => _IsChildrenVisible;
            set
            {
                SetProperty(ref _IsChildrenVisible, value);
                // IsChildrenExist is computed, so its change must be raised here or bound views
                // keep the old value.
                OnPropertyChanged(nameof(IsChildrenExist));
            }
        }

        ICommand _ViewRepliesCommand;
        /// <summary>
        /// Created on first read and then cached, so every binding gets the same command instance.
        /// </summary>
        public ICommand ViewRepliesCommand => _ViewRepliesCommand 
                                                ?? (_ViewRepliesCommand = new Command((obj) => 
                                                {
                                                    this.IsChildrenVisible = true;
                                                }));
        
        ICommand _HideRepliesCommand;
        public ICommand HideRepliesCommand => _HideRepliesCommand
                                                ?? (_HideRepliesCommand = new Command((obj) => 
                                                {
                                                    this.IsChildrenVisible = false;
                                                }));

        ICommand _ReplyTappedCommand;
        public ICommand ReplyTappedCommand => _ReplyTappedCommand
                                                ?? ( _ReplyTappedCommand = new Command((obj) => 
                                                    {
                                                        this.IsReplyVisible = true;
                                                    }));

        ICommand _ReplyCompletedCommand;
        public ICommand ReplyCompletedCommand => _ReplyCompletedCommand
            ?? ( _ReplyCompletedCommand = new Command<string>((comment) => 
            { 
                // Sends a named tuple of ReplyComment and ParentId; subscribers must use the same
                // message name, sender type and argument type to receive it.
                MessagingCenter.Send(App.HomePage, "ReplySubmitted", (ReplyComment: comment, ParentId: Id));
            }));
    }
}
