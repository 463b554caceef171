// Strongly typed access to Loc.resx, written in the form the resx designer generates: one
// property per key. A key added to Loc.resx gets its property here.
using System.Globalization;
using System.Resources;

namespace GarroVia.Localization
{
    public class Loc
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("GarroVia.Localization.Loc", typeof(Loc).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Culture used by the properties below; null means the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static string Buy_Title => ResourceManager.GetString("Buy_Title", Culture);
        public static string CNO_ObjetDescriptionPlaceholderValoriser => ResourceManager.GetString("CNO_ObjetDescriptionPlaceholderValoriser", Culture);
        public static string CNO_ObjetDescriptionValoriser => ResourceManager.GetString("CNO_ObjetDescriptionValoriser", Culture);
        public static string CNO_ObjetErrorNoName => ResourceManager.GetString("CNO_ObjetErrorNoName", Culture);
        public static string CNO_ObjetNameValoriser => ResourceManager.GetString("CNO_ObjetNameValoriser", Culture);
        public static string CNO_TitleExpertiser => ResourceManager.GetString("CNO_TitleExpertiser", Culture);
        public static string CNO_TitleSecuriser => ResourceManager.GetString("CNO_TitleSecuriser", Culture);
        public static string CNO_TitleValoriser => ResourceManager.GetString("CNO_TitleValoriser", Culture);
        public static string Category_Prefix => ResourceManager.GetString("Category_Prefix", Culture);
        public static string ChangePassword_FieldInvalid => ResourceManager.GetString("ChangePassword_FieldInvalid", Culture);
        public static string ChangePassword_Ok_Message => ResourceManager.GetString("ChangePassword_Ok_Message", Culture);
        public static string ChangePassword_Ok_Title => ResourceManager.GetString("ChangePassword_Ok_Title", Culture);
        public static string Common_Back => ResourceManager.GetString("Common_Back", Culture);
        public static string Common_DoNotDisplayAnymore => ResourceManager.GetString("Common_DoNotDisplayAnymore", Culture);
        public static string Common_Down => ResourceManager.GetString("Common_Down", Culture);
        public static string Common_Error => ResourceManager.GetString("Common_Error", Culture);
        public static string Common_Front => ResourceManager.GetString("Common_Front", Culture);
        public static string Common_LangCode => ResourceManager.GetString("Common_LangCode", Culture);
        public static string Common_Left => ResourceManager.GetString("Common_Left", Culture);
        public static string Common_No => ResourceManager.GetString("Common_No", Culture);
        public static string Common_Ok => ResourceManager.GetString("Common_Ok", Culture);
        public static string Common_Right => ResourceManager.GetString("Common_Right", Culture);
        public static string Common_Up => ResourceManager.GetString("Common_Up", Culture);
        public static string Common_Yes => ResourceManager.GetString("Common_Yes", Culture);
        public static string DLP_ErrorCannotOpen => ResourceManager.GetString("DLP_ErrorCannotOpen", Culture);
        public static string Error_AccountBlocked => ResourceManager.GetString("Error_AccountBlocked", Culture);
        public static string Error_AccountInactive => ResourceManager.GetString("Error_AccountInactive", Culture);
        public static string Error_BadUsernameOrPassword => ResourceManager.GetString("Error_BadUsernameOrPassword", Culture);
        public static string Error_Default => ResourceManager.GetString("Error_Default", Culture);
        public static string Error_LocalUnattended => ResourceManager.GetString("Error_LocalUnattended", Culture);
        public static string Error_NoTokenProvided => ResourceManager.GetString("Error_NoTokenProvided", Culture);
        public static string Error_ServerUnavailable => ResourceManager.GetString("Error_ServerUnavailable", Culture);
        public static string Error_UnregisteredRalrimexError => ResourceManager.GetString("Error_UnregisteredRalrimexError", Culture);
        public static string ForgotPassword_Error_Message => ResourceManager.GetString("ForgotPassword_Error_Message", Culture);
        public static string ForgotPassword_Ok_Message => ResourceManager.GetString("ForgotPassword_Ok_Message", Culture);
        public static string ForgotPassword_Ok_Title => ResourceManager.GetString("ForgotPassword_Ok_Title", Culture);
        public static string Help_Expertiser_Text => ResourceManager.GetString("Help_Expertiser_Text", Culture);
        public static string Help_Objet_Text => ResourceManager.GetString("Help_Objet_Text", Culture);
        public static string Help_Photo_Text => ResourceManager.GetString("Help_Photo_Text", Culture);
        public static string Help_Securiser_Text => ResourceManager.GetString("Help_Securiser_Text", Culture);
        public static string Help_Text => ResourceManager.GetString("Help_Text", Culture);
        public static string Help_Title => ResourceManager.GetString("Help_Title", Culture);
        public static string Help_Valoriser_Text => ResourceManager.GetString("Help_Valoriser_Text", Culture);
        public static string Loading => ResourceManager.GetString("Loading", Culture);
        public static string Login_Cannot_Message => ResourceManager.GetString("Login_Cannot_Message", Culture);
        public static string MainPage_NoValue => ResourceManager.GetString("MainPage_NoValue", Culture);
        public static string Menu_GroupApp => ResourceManager.GetString("Menu_GroupApp", Culture);
        public static string Menu_GroupLegal => ResourceManager.GetString("Menu_GroupLegal", Culture);
        public static string Menu_GroupOnlineServices => ResourceManager.GetString("Menu_GroupOnlineServices", Culture);
        public static string Menu_ItemContact => ResourceManager.GetString("Menu_ItemContact", Culture);
        public static string Menu_ItemMyAccount => ResourceManager.GetString("Menu_ItemMyAccount", Culture);
        public static string Menu_ItemPrivacyPolicy => ResourceManager.GetString("Menu_ItemPrivacyPolicy", Culture);
        public static string Menu_ItemTerms => ResourceManager.GetString("Menu_ItemTerms", Culture);
        public static string Menu_LinkAlreLio => ResourceManager.GetString("Menu_LinkAlreLio", Culture);
        public static string Menu_LinkContact => ResourceManager.GetString("Menu_LinkContact", Culture);
        public static string Menu_LinkPrivacy => ResourceManager.GetString("Menu_LinkPrivacy", Culture);
        public static string Menu_LinkTerms => ResourceManager.GetString("Menu_LinkTerms", Culture);
        public static string MyAccount_Field_Invalid => ResourceManager.GetString("MyAccount_Field_Invalid", Culture);
        public static string MyAccount_Update_Ko_Message => ResourceManager.GetString("MyAccount_Update_Ko_Message", Culture);
        public static string MyAccount_Update_Ok_Message => ResourceManager.GetString("MyAccount_Update_Ok_Message", Culture);
        public static string MyAccount_Update_Ok_Title => ResourceManager.GetString("MyAccount_Update_Ok_Title", Culture);
        public static string MyAccount_ZIPCode_Invalid => ResourceManager.GetString("MyAccount_ZIPCode_Invalid", Culture);
        public static string OLT_RoomCreate => ResourceManager.GetString("OLT_RoomCreate", Culture);
        public static string OLT_RoomFinished => ResourceManager.GetString("OLT_RoomFinished", Culture);
        public static string OLT_RoomIncomplete => ResourceManager.GetString("OLT_RoomIncomplete", Culture);
        public static string OL_Status_Finished => ResourceManager.GetString("OL_Status_Finished", Culture);
        public static string OL_Status_InReview => ResourceManager.GetString("OL_Status_InReview", Culture);
        public static string OL_Status_NotFinished => ResourceManager.GetString("OL_Status_NotFinished", Culture);
        public static string ObjetService_Creating => ResourceManager.GetString("ObjetService_Creating", Culture);
        public static string ObjetService_Creating_ErrorApi => ResourceManager.GetString("ObjetService_Creating_ErrorApi", Culture);
        public static string ObjetService_Creating_ErrorTimeout => ResourceManager.GetString("ObjetService_Creating_ErrorTimeout", Culture);
        public static string ObjetService_Creating_ErrorWeb => ResourceManager.GetString("ObjetService_Creating_ErrorWeb", Culture);
        public static string ObjetService_Refreshing => ResourceManager.GetString("ObjetService_Refreshing", Culture);
        public static string ObjetService_Refreshing_ErrorApi => ResourceManager.GetString("ObjetService_Refreshing_ErrorApi", Culture);
        public static string ObjetService_Refreshing_ErrorWeb => ResourceManager.GetString("ObjetService_Refreshing_ErrorWeb", Culture);
        public static string ObjetService_Sending => ResourceManager.GetString("ObjetService_Sending", Culture);
        public static string ObjetService_Sending_ErrorApi => ResourceManager.GetString("ObjetService_Sending_ErrorApi", Culture);
        public static string ObjetService_Sending_ErrorWeb => ResourceManager.GetString("ObjetService_Sending_ErrorWeb", Culture);
        public static string PDP_AlertShareMessage => ResourceManager.GetString("PDP_AlertShareMessage", Culture);
        public static string PDP_AlertShareTitle => ResourceManager.GetString("PDP_AlertShareTitle", Culture);
        public static string PUDP_GPS_Ko => ResourceManager.GetString("PUDP_GPS_Ko", Culture);
        public static string PUDP_GPS_Lat => ResourceManager.GetString("PUDP_GPS_Lat", Culture);
        public static string PUDP_GPS_Long => ResourceManager.GetString("PUDP_GPS_Long", Culture);
        public static string PUDP_GPS_MaybeFake => ResourceManager.GetString("PUDP_GPS_MaybeFake", Culture);
        public static string PUDP_KX_InvalidSignature => ResourceManager.GetString("PUDP_KX_InvalidSignature", Culture);
        public static string PUDP_KX_Modified => ResourceManager.GetString("PUDP_KX_Modified", Culture);
        public static string PUDP_KX_NotKeeexed => ResourceManager.GetString("PUDP_KX_NotKeeexed", Culture);
        public static string PUDP_KX_Ok => ResourceManager.GetString("PUDP_KX_Ok", Culture);
        public static string PUDP_TS_InProcessing => ResourceManager.GetString("PUDP_TS_InProcessing", Culture);
        public static string PUDP_TS_No => ResourceManager.GetString("PUDP_TS_No", Culture);
        public static string PUDP_TS_NoNet => ResourceManager.GetString("PUDP_TS_NoNet", Culture);
        public static string PUDP_TS_Ok => ResourceManager.GetString("PUDP_TS_Ok", Culture);
        public static string PUDP_TS_OkBlkCh => ResourceManager.GetString("PUDP_TS_OkBlkCh", Culture);
        public static string PUDP_TS_Ok_Date => ResourceManager.GetString("PUDP_TS_Ok_Date", Culture);
        public static string PUDP_TS_Ok_Time => ResourceManager.GetString("PUDP_TS_Ok_Time", Culture);
        public static string PUDP_TS_TSAOk => ResourceManager.GetString("PUDP_TS_TSAOk", Culture);
        public static string Register_AgreeTerms_Message => ResourceManager.GetString("Register_AgreeTerms_Message", Culture);
        public static string Register_AgreeTerms_Title => ResourceManager.GetString("Register_AgreeTerms_Title", Culture);
        public static string TDP_ErrorMessage => ResourceManager.GetString("TDP_ErrorMessage", Culture);
        public static string TDP_Title => ResourceManager.GetString("TDP_Title", Culture);
        public static string TPP_ErrorMessage => ResourceManager.GetString("TPP_ErrorMessage", Culture);
        public static string TPP_Processing => ResourceManager.GetString("TPP_Processing", Culture);
        public static string TPP_Title => ResourceManager.GetString("TPP_Title", Culture);
        public static string TRP_ErrorMessage => ResourceManager.GetString("TRP_ErrorMessage", Culture);
        public static string TRP_Processing => ResourceManager.GetString("TRP_Processing", Culture);
        public static string TRP_Title => ResourceManager.GetString("TRP_Title", Culture);
        public static string Transport_AppExpiredStore_Message => ResourceManager.GetString("Transport_AppExpiredStore_Message", Culture);
        public static string Transport_AppExpired_Message => ResourceManager.GetString("Transport_AppExpired_Message", Culture);
        public static string Transport_AppExpired_Title => ResourceManager.GetString("Transport_AppExpired_Title", Culture);
        public static string Transport_Report_NotEnoughPics => ResourceManager.GetString("Transport_Report_NotEnoughPics", Culture);
        public static string Transport_Scan_Bottom => ResourceManager.GetString("Transport_Scan_Bottom", Culture);
        public static string Transport_Scan_Top => ResourceManager.GetString("Transport_Scan_Top", Culture);
        public static string Transport_Securiser_Credits_0 => ResourceManager.GetString("Transport_Securiser_Credits_0", Culture);
        public static string Transport_Securiser_Credits_1 => ResourceManager.GetString("Transport_Securiser_Credits_1", Culture);
        public static string Transport_Securiser_Credits_2 => ResourceManager.GetString("Transport_Securiser_Credits_2", Culture);
        public static string Transport_Status_ApDeb => ResourceManager.GetString("Transport_Status_ApDeb", Culture);
        public static string Transport_Status_ApEmb => ResourceManager.GetString("Transport_Status_ApEmb", Culture);
        public static string Transport_Status_Appraised => ResourceManager.GetString("Transport_Status_Appraised", Culture);
        public static string Transport_Status_Appraising_Long => ResourceManager.GetString("Transport_Status_Appraising_Long", Culture);
        public static string Transport_Status_AvDeb => ResourceManager.GetString("Transport_Status_AvDeb", Culture);
        public static string Transport_Status_AvEmb => ResourceManager.GetString("Transport_Status_AvEmb", Culture);
        public static string Transport_Status_Misc => ResourceManager.GetString("Transport_Status_Misc", Culture);
        public static string Transport_Status_Secured => ResourceManager.GetString("Transport_Status_Secured", Culture);
        public static string Transport_Status_Secured_Long => ResourceManager.GetString("Transport_Status_Secured_Long", Culture);
        public static string UserService_CantContactRalrimexAPI => ResourceManager.GetString("UserService_CantContactRalrimexAPI", Culture);
        public static string UserService_Connected => ResourceManager.GetString("UserService_Connected", Culture);
        public static string UserService_Connecting => ResourceManager.GetString("UserService_Connecting", Culture);
        public static string UserService_CreatingAccount => ResourceManager.GetString("UserService_CreatingAccount", Culture);
        public static string UserService_CreatingAccountError => ResourceManager.GetString("UserService_CreatingAccountError", Culture);
        public static string UserService_CreatingAccountOk_Message => ResourceManager.GetString("UserService_CreatingAccountOk_Message", Culture);
        public static string UserService_CreatingAccountOk_Title => ResourceManager.GetString("UserService_CreatingAccountOk_Title", Culture);
        public static string UserService_SavedNewPassword => ResourceManager.GetString("UserService_SavedNewPassword", Culture);
        public static string UserService_Saving => ResourceManager.GetString("UserService_Saving", Culture);
        public static string UserService_SavingNewPassword => ResourceManager.GetString("UserService_SavingNewPassword", Culture);
        public static string UserService_SendingRequest => ResourceManager.GetString("UserService_SendingRequest", Culture);
        public static string View_Advice_ExpertiseReady => ResourceManager.GetString("View_Advice_ExpertiseReady", Culture);
        public static string View_Advice_ExpertiseValorise => ResourceManager.GetString("View_Advice_ExpertiseValorise", Culture);
        public static string View_Advice_NotExpertiseYet => ResourceManager.GetString("View_Advice_NotExpertiseYet", Culture);
        public static string View_Advice_NotSecuredYet => ResourceManager.GetString("View_Advice_NotSecuredYet", Culture);
        public static string View_Advice_NotValoriseYet => ResourceManager.GetString("View_Advice_NotValoriseYet", Culture);
        public static string View_Advice_ValoriseReady => ResourceManager.GetString("View_Advice_ValoriseReady", Culture);
        public static string View_Alert_AlreadyDoneMessage => ResourceManager.GetString("View_Alert_AlreadyDoneMessage", Culture);
        public static string View_Alert_AlreadyDoneTitle => ResourceManager.GetString("View_Alert_AlreadyDoneTitle", Culture);
        public static string View_Alert_CannotAddPicturesMessage => ResourceManager.GetString("View_Alert_CannotAddPicturesMessage", Culture);
        public static string View_Alert_CannotAddPicturesTitle => ResourceManager.GetString("View_Alert_CannotAddPicturesTitle", Culture);
        public static string View_Alert_DeleteMessage => ResourceManager.GetString("View_Alert_DeleteMessage", Culture);
        public static string View_Alert_DeleteTitle => ResourceManager.GetString("View_Alert_DeleteTitle", Culture);
        public static string View_Alert_Expertise_NotEnoughPicturesMessage => ResourceManager.GetString("View_Alert_Expertise_NotEnoughPicturesMessage", Culture);
        public static string View_Alert_Expertise_NotEnoughPicturesTitle => ResourceManager.GetString("View_Alert_Expertise_NotEnoughPicturesTitle", Culture);
        public static string View_Alert_FullPicturesMessage => ResourceManager.GetString("View_Alert_FullPicturesMessage", Culture);
        public static string View_Alert_FullPicturesTitle => ResourceManager.GetString("View_Alert_FullPicturesTitle", Culture);
        public static string View_Alert_InProgressMessage => ResourceManager.GetString("View_Alert_InProgressMessage", Culture);
        public static string View_Alert_InProgressTitle => ResourceManager.GetString("View_Alert_InProgressTitle", Culture);
        public static string View_Alert_Valoriser_NotEnoughPicturesMessage => ResourceManager.GetString("View_Alert_Valoriser_NotEnoughPicturesMessage", Culture);
        public static string View_Alert_Valoriser_NotEnoughPicturesTitle => ResourceManager.GetString("View_Alert_Valoriser_NotEnoughPicturesTitle", Culture);
        public static string View_Angle1 => ResourceManager.GetString("View_Angle1", Culture);
        public static string View_Angle2 => ResourceManager.GetString("View_Angle2", Culture);
        public static string View_Angle3 => ResourceManager.GetString("View_Angle3", Culture);
        public static string View_Angle4 => ResourceManager.GetString("View_Angle4", Culture);
        public static string View_ConfirmSendMessage => ResourceManager.GetString("View_ConfirmSendMessage", Culture);
        public static string View_ConfirmSendTitle => ResourceManager.GetString("View_ConfirmSendTitle", Culture);
        public static string View_Confirm_DocumentsAdviceMessage => ResourceManager.GetString("View_Confirm_DocumentsAdviceMessage", Culture);
        public static string View_Confirm_DocumentsAdviceTitle => ResourceManager.GetString("View_Confirm_DocumentsAdviceTitle", Culture);
        public static string View_Confirm_ExpertiseAdviceMessage => ResourceManager.GetString("View_Confirm_ExpertiseAdviceMessage", Culture);
        public static string View_Confirm_ExpertiseAdviceTitle => ResourceManager.GetString("View_Confirm_ExpertiseAdviceTitle", Culture);
        public static string View_Confirm_ValoriserAdviceMessage => ResourceManager.GetString("View_Confirm_ValoriserAdviceMessage", Culture);
        public static string View_Confirm_ValoriserAdviceTitle => ResourceManager.GetString("View_Confirm_ValoriserAdviceTitle", Culture);
        public static string View_Document => ResourceManager.GetString("View_Document", Culture);
        public static string View_Document_Type => ResourceManager.GetString("View_Document_Type", Culture);
        public static string View_Documents => ResourceManager.GetString("View_Documents", Culture);
        public static string View_Photos => ResourceManager.GetString("View_Photos", Culture);
        public static string View_Status_ExpertiseInProgress => ResourceManager.GetString("View_Status_ExpertiseInProgress", Culture);
        public static string View_Status_ExpertiseNoValue => ResourceManager.GetString("View_Status_ExpertiseNoValue", Culture);
        public static string View_Status_ExpertiseReady => ResourceManager.GetString("View_Status_ExpertiseReady", Culture);
        public static string View_Status_ExpertiseValue => ResourceManager.GetString("View_Status_ExpertiseValue", Culture);
        public static string View_Status_NotExpertiseYet => ResourceManager.GetString("View_Status_NotExpertiseYet", Culture);
        public static string View_Status_NotSecuredYet => ResourceManager.GetString("View_Status_NotSecuredYet", Culture);
        public static string View_Status_NotValoriseYet => ResourceManager.GetString("View_Status_NotValoriseYet", Culture);
        public static string View_Status_Secured => ResourceManager.GetString("View_Status_Secured", Culture);
        public static string View_Status_ValoriseInProgress => ResourceManager.GetString("View_Status_ValoriseInProgress", Culture);
        public static string View_Status_ValoriseNoValue => ResourceManager.GetString("View_Status_ValoriseNoValue", Culture);
        public static string View_Status_ValoriseReady => ResourceManager.GetString("View_Status_ValoriseReady", Culture);
        public static string View_Status_ValoriseValue => ResourceManager.GetString("View_Status_ValoriseValue", Culture);
        public static string View_Toast_CanceledSend => ResourceManager.GetString("View_Toast_CanceledSend", Culture);
        public static string View_Toast_Deleted => ResourceManager.GetString("View_Toast_Deleted", Culture);
        public static string View_Toast_NotDeleted => ResourceManager.GetString("View_Toast_NotDeleted", Culture);
        public static string View_Toast_Sent => ResourceManager.GetString("View_Toast_Sent", Culture);
    }
}
