/*
 * Hands content to other Android apps through intents started on the Forms context. A URL goes to
 * whatever app handles viewing it, and a local photo is shared as a content URI together with an
 * explanatory text body. ShareByEmail takes the same generic send path as ShareDocumentFile, and
 * no email-specific action or address is set, so the user picks the receiving app.
 */
using System;
using Xamarin.Forms;
using Android.Content;
using System.IO;
using Java.IO;
using Android.Net;
using Android.Support.V4.Content;
namespace PhotoProof.Android
{
    public class Share : IShare
    {
        public void OpenUrlInBrowser(string url){
            // ActionView with a parsed URI lets the system choose the app; if no app handles the
            // URL, StartActivity throws rather than returning a result.
            Intent intent = new Intent (Intent.ActionView);
            intent.SetData(global::Android.Net.Uri.Parse(url));
            Xamarin.Forms.Forms.Context.StartActivity (intent);
        }

        public void ShareByEmail(string filepath)
        {
            ShareDocumentFile(filepath);
        }

        public void ShareDocumentFile(string filepath)
        {
            // FileProvider turns the local path into a content URI. The authority string must
            // match a provider declared in the app manifest, and the file must lie under a path
            // that provider exposes, or GetUriForFile throws.
            global::Android.Net.Uri photoURI = FileProvider.GetUriForFile(Xamarin.Forms.Forms.Context,
                                           "fr.ralrimex.patrimonia.provider",
                                           new Java.IO.File(filepath));
            
            var intent = new Intent();
            intent.SetAction(Intent.ActionSend);
            // The MIME type is fixed, so a non-JPEG path is still announced as image/jpeg.
            intent.SetType("image/jpeg");
            intent.PutExtra(Intent.ExtraStream, photoURI);

            // Only the file name, not its directory, is inserted into the body at {0}.
            var name = Path.GetFileName(filepath);
            string body = string.Format("\n\n\n-----------------------------\n\nL'image {0} attachée en pièce jointe a été prise avec Ralrimex Patrimonia, et est protégée avec la technologie AlreLio\n\n\n\nVous ne devriez faire confiance à cette photographie que si elle est déclarée valide par le site https://services.alrelio.me/verify ou par un site partenaire tel que le Clusir PACA https://clusir-paca.fr \n\nPour le vérifier, il suffit d'un simple glisser-déposer sur https://services.alrelio.me/verify ou sur une application développée par AlreLio (ChatOps) \n\n\n\nLa technologie AlreLio injecte des preuves embarquées dans les métadonnées de l'image telles que :\n\n- une preuve d'intégrité, permettant de s'assurer qu'elle n'a pas été modifiée,\n\n- une signature numérique, permettant d'authentifier l'auteur de la photo,\n\n- une géolocalisation, si celle-ci était disponible sur l'appareil de l'auteur,\n\n- un horodatage légal (appelé TSA), ainsi qu'un ancrage sur la Blockchain Bitcoin apportant une preuve de date et d'existence.\n\n\n\nPour en savoir plus sur la technologie AlreLio de preuves autoembarquées par les fichiers, rendez-vous sur https://alrelio.me\n", name);
            intent.PutExtra(Intent.ExtraText, body);

            // Without this grant the receiving app could not open the content URI, since
            // FileProvider URIs are readable only by apps given permission.
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

            Xamarin.Forms.Forms.Context.StartActivity(intent);

        }
    }
}
