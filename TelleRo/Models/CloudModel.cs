/*
 * Defines the two vocabularies passed to IFirebaseAnalytic.TrackEvent. EventName names the screen
 * or area an event belongs to, and EventKey names what is recorded there, from page name and
 * source to specific clicks, successes and failures.
 */
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public enum EventName
    {
        PAGE_VIEW,
        FIRST_SCREEN,
        LOGIN,
        REGISTER,
        CONTINUE_GUEST,
        LOGOUT,
        HOMEPAGE,
        TOPICS_FILTER,
        ARCHIVE,
        ARTICLE,
        THE_WORKS,
        LOCKSCREEN,
        SHAREABLE_IMAGES,
        ABOUT,
        CONTRIBUTE,
        DONATE,
        PROFILE,
        SEARCH
    }

    public enum EventKey
    {
        /// <summary>
        /// none is the first member and has the value 0, so default(EventKey) and any unassigned
        /// EventKey field read as none.
        /// </summary>
        none,
        PAGE_NAME,
        PAGE_SOURCE,
        USER_ACTION,
        USER_RESULT,
        LOAD_MORE_POSTS,
        GUEST_LIKE_BUTTON_CLICK,
        GUEST_FOLLOW_CATEGORY_CLICK,
        LIKE_ARTICLE_SUCCESS,
        UNLIKE_ARTICLE_SUCCESS,
        FOLLOW_CATEGORY_OK_CLICK,
        FOLLOW_CATEGORY_CANCEL_CLICK,
        UNFOLLOW_CATEGORY_OK_CLICK,
        UNFOLLOW_CATEGORY_CANCEL_CLICK,
        AUTHOR_PROFILE_CLICK,
        VIEW_COMMENTS,
        SUBMIT_COMMENT_SUCCESS,
        SUBMIT_REPLY_COMMENT_SUCCESS,
        VIEW_DETAIL_CLICK,
        BROWSE_NEXT,
        REACH_END_OF_POST,
        SHARE_BUTTON_CLICK,
        DOWNLOAD_BUTTON_CLICK,
        DOWNLOAD_SUCCESS,
        DOWNLOAD_FAILED,
        KEYWORD
    }
}
