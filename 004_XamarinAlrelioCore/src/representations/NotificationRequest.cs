/*
 * Outgoing notification payload whose fields span several event kinds; each factory method fills
 * only the fields its kind uses and leaves the rest at their defaults. Newtonsoft writes enums as
 * their numeric values unless a converter is configured, so the order of enum members matters to
 * whatever reads the JSON.
 */
using System;
using System.Collections.Generic;

namespace XamarinAlrelioCore.representations
{
    public class NotificationRequest : AbstractJson
    {
        /// <summary>
        /// Only VERIFIED, ADD_USER and SHARED have factory methods here; the other kinds have to be
        /// built by setting properties directly.
        /// </summary>
        public enum NotificationKind
        {
            SHARED, VERIFIED, NEW_VERSION, ADD_USER, CHANGE_SHARE_OPTION, CHANGE_AVATAR, INVITE_LICENSE, JOIN_CHANNEL, LAST_ACCESS
        }

        /// <summary>
        /// A factory that does not set state, such as CreateVerify, leaves it at START, which is
        /// value 0.
        /// </summary>
        public enum NotificationState
        {
            START, COMPLETE, CANCEL, REQUEST, DENIED, BLOCKED, ACCEPTED
        }

        /// <summary>
        /// In the same way, docType stays FILE unless CreateShare sets it.
        /// </summary>
        public enum DocumentType
        {
            FILE, MESSAGE, COMMENT, CONCEPT, REFERENCE, VERSION_LINK, AGREEMENT
        }

        public String name { get; set; }
        public String authorId { get; set; }
        public String topicId { get; set; }
        public String hash { get; set; }
        public NotificationKind kind { get; set; }
        public String nextTopicId { get; set; }
        public NotificationState state { get; set; }
        public List<String> participantIds { get; set; }
        public List<String> sharedIds { get; set; }
        public List<String> recipientIds { get; set; }
        public String weblink { get; set; }
        public DocumentType docType { get; set; }
        public bool email { get; set; }
        public long time { get; set; }
        public ShareOptionRequest shareOption { get; set; }

        /// <summary>
        /// Leaves hash, shareOption and the shared and participant lists as null, state as START
        /// and email as false.
        /// </summary>
        public static NotificationRequest CreateVerify(String topicId, String name, String authorId,
            List<String> recipientIds, long time)
        {
            return new NotificationRequest { kind = NotificationKind.VERIFIED, topicId = topicId, name = name, authorId = authorId,
                recipientIds = recipientIds, time = time };
        }

        public static NotificationRequest CreateAddUser(String authorId, String name, NotificationState state, ShareOptionRequest shareOption, long time)
        {
            return new NotificationRequest { kind = NotificationKind.ADD_USER, name=name, authorId = authorId, state=state, shareOption=shareOption, time = time };
        }
        
        /// <summary>
        /// The only factory that sets docType, email and weblink; the three lists are stored by
        /// reference as given, not copied.
        /// </summary>
        public static NotificationRequest CreateShare(String topicId, String hash, String name, NotificationState state, 
            List<String> recipientIds, List<String> sharedIds, List<String> participantIds, String weblink, DocumentType docType, bool email, long time)
        {
            return new NotificationRequest { kind = NotificationKind.SHARED, topicId = topicId, hash = hash, name = name, state=state,
                 recipientIds = recipientIds, sharedIds = sharedIds, participantIds=participantIds,weblink = weblink, docType = docType, email = email, time = time};
        }
    }
}
