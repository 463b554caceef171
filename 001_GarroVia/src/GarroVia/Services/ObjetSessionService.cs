/*
 * Keeps one shared "current" Objet for the app and applies every change to it (photos, documents,
 * status, goal, categories) inside Realm write transactions. Each mutating method checks its
 * preconditions, writes to Realm, then calls OnObjetChanged, which upserts the object again and
 * raises ObjetChanged on the UI thread. Remote steps go through RestService (create, photo upload,
 * evaluation, refresh, category purchase), with a UserDialogs loading overlay and a localized
 * alert for API, web and timeout failures. Credit counters are pulled back into UserSessionService
 * after calls that spend them. The read-only helpers at the end work out from the photo list
 * whether more pictures may be taken and whether the object is complete enough to send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhotoProof.Configs;
using GarroVia.Models;
using PhotoProof;
using Xamarin.Forms;
using static PhotoProof.Configs.Consts;
using GarroVia.Localization;
using System.Net.Http;
using GarroVia.Exceptions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using System.Net;
using GarroVia.Models.Http;

namespace GarroVia.Services
{
    public class ObjetSessionService
    {
        #region Properties

        /// <summary>
        /// Backing field for the singleton; it stays null until Instance is first read.
        /// </summary>
        static ObjetSessionService _Instance;

        /// <summary>
        /// Lazily created on first access and then shared by every caller, so CurrentObjet is one
        /// piece of state for the whole app.
        /// </summary>
        public static ObjetSessionService Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new ObjetSessionService();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Null while no object is open; only methods of this class can replace it.
        /// </summary>
        public Objet CurrentObjet { get; private set; }
        public int CurrentCategoryWanted;

        #endregion

        #region Events

        /// <summary>
        /// Raised on the main thread with null EventArgs, so handlers must not read the event
        /// arguments.
        /// </summary>
        public event EventHandler<EventArgs> ObjetChanged;
        /// <summary>
        /// Upserts CurrentObjet (update: true) so later field changes reach the store, then queues
        /// the event on the UI thread. When CurrentObjet is null, as after DeleteCurrentObjet,
        /// nothing is stored and only the event is raised.
        /// </summary>
        public void OnObjetChanged()
        {
            if (CurrentObjet != null)
            {
                RealmService.Instance.RealmInstance.Write(() =>
                {
                    RealmService.Instance.RealmInstance.Add(CurrentObjet, update: true);
                });
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                (ObjetChanged)?.Invoke(this, null);
            });
        }

        #endregion

        #region Gestion des objets dans la session

        /// <summary>
        /// Ouvrir un objet qui existe déjà.
        /// </summary>
        /// <param name="objet">L'objet à ouvrir</param>
        public async Task OpenObjet(Objet objet)
        {
            // Set before navigation so the page being opened can already read CurrentObjet.
            CurrentObjet = objet;
            await PageNavigationService.Instance.ViewObjet(objet);
            // Raised only after navigation has finished, which also saves the object to Realm.
            OnObjetChanged();
        }

        /// <summary>
        /// Créer un nouvel objet.
        /// </summary>
        /// <param name="objet">L'objet à créer</param>
        public async Task CreateObjet(Objet objet)
        {
            // CurrentObjet is set before the API call because SendObjetToRalrimexAPI works on it.
            // On a caught failure the object stays current, but no page is opened and no event is
            // raised.
            CurrentObjet = objet;

            // The overlay is hidden in each catch and again after the try block, so it is closed
            // on both the success path and the handled-failure paths.
            var progressDialog = UserDialogs.Instance.Loading(Loc.ObjetService_Creating, null, null, true);
            
            try
            {
                // Assigns the server Id and categories to CurrentObjet; if it throws, navigation,
                // the credit refresh and the event are all skipped.
                await SendObjetToRalrimexAPI();
                await PageNavigationService.Instance.CreateObjet(objet);
                // Credits are refreshed after creation, when the server may have debited the
                // account.
                await UserSessionService.Instance.GetCredits();
                OnObjetChanged();
            }
            catch (ApiException)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.ObjetService_Creating_ErrorApi, Loc.Common_Error, Loc.Common_Ok);
            }
            catch (WebException)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.ObjetService_Creating_ErrorWeb, Loc.Common_Error, Loc.Common_Ok);
            }
            catch (TaskCanceledException)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.ObjetService_Creating_ErrorTimeout, Loc.Common_Error, Loc.Common_Ok);
            }

            progressDialog.Hide();
        }

        /// <summary>
        /// Fermer un objet.
        /// </summary>
        public void CloseObjet()
        {
            // Only drops the reference: nothing is written to Realm and ObjetChanged is not
            // raised, so listeners keep the last object until the next change.
            CurrentObjet = null;
        }

        #endregion

        #region Gestion des photos

        /// <summary>
        /// Ajouter une photo dans un objet.
        /// </summary>
        /// <param name="photo">Photo à inclure</param>
        public void AddPhoto(Photo photo)
        {
            // Both checks run before any write, so a failed call leaves the store untouched.
            if (CurrentObjet == null)
            {
                throw new NullReferenceException("ObjectSessionService: Objet is null, can't add picture");
            }

            if (photo == null)
            {
                throw new NullReferenceException("ObjectSessionService: Photo is null, can't add picture");
            }

            RealmService.Instance.RealmInstance.Write(() =>
            {
                // The first photo moves status 0 to 1 in the same transaction that adds it; other
                // statuses are left as they are.
                if (CurrentObjet.Status.Equals(0))
                {
                    CurrentObjet.Status = 1;
                }

                CurrentObjet.PhotosList.Add(photo);
            });

            OnObjetChanged();
        }

        /// <summary>
        /// Supprimer toutes les photos
        /// </summary>
        public void DeleteAllPhotos()
        {
            // An empty list returns early without touching Realm or raising the event.
            if (CurrentObjet == null)
            {
                throw new NullReferenceException("ObjectSessionService: Objet is null, can't delete picture");
            }

            if (CurrentObjet.PhotosList.Count == 0)
            {
                return;
            }

            RealmService.Instance.RealmInstance.Write(() =>
            {
                // For each photo the file at ImageSourceFilePath is deleted when FilePath is
                // non-empty, then the Realm object is removed; the list is cleared after the loop
                // in the same transaction.
                foreach (var photo in Instance.CurrentObjet.PhotosList)
                {
                    if (!string.IsNullOrEmpty(photo.FilePath))
                    {
                        DependencyService.Get<IFileSystemTools>(DependencyFetchTarget.GlobalInstance).Delete(photo.ImageSourceFilePath);
                    }

                    RealmService.Instance.RealmInstance.Remove(photo);
                }
                CurrentObjet.PhotosList.Clear();
            });

            OnObjetChanged();
        }

        /// <summary>
        /// Supprimer tous les documents
        /// </summary>
        public void DeleteAllDocuments()
        {
            // Same pattern as DeleteAllPhotos, but documents have no files on disk, so only the
            // Realm objects are removed.
            if (CurrentObjet == null)
            {
                throw new NullReferenceException("ObjectSessionService: Objet is null, can't delete picture");
            }

            if (CurrentObjet.DocumentsList.Count == 0)
            {
                return;
            }

            RealmService.Instance.RealmInstance.Write(() =>
            {
                foreach (var document in Instance.CurrentObjet.DocumentsList)
                {
                    RealmService.Instance.RealmInstance.Remove(document);
                }

                CurrentObjet.DocumentsList.Clear();
            });

            OnObjetChanged();
        }

        /// <summary>
        /// Supprimer une photo via sa référence.
        /// </summary>
        /// <param name="photo">Photo à supprimer</param>
        public void DeletePhoto(Photo photo)
        {
            if (CurrentObjet == null)
            {
                throw new NullReferenceException("ObjectSessionService: Objet is null, can't delete picture");
            }

            // This check comes before the null-photo check, so a null photo on an empty list
            // returns quietly instead of throwing.
            if (CurrentObjet.PhotosList.Count == 0)
            {
                return;
            }

            if (photo == null)
            {
                throw new NullReferenceException("ObjectSessionService: Photo is null, can't delete picture");
            }

            // A photo that is not in the current list is ignored: no file, store or event change.
            if (CurrentObjet.PhotosList.Contains(photo))
            {
                // The file is deleted before the transaction, so if the write then fails the
                // record stays while its file is already gone.
                if (!string.IsNullOrEmpty(photo.FilePath))
                {
                    DependencyService.Get<IFileSystemTools>(DependencyFetchTarget.GlobalInstance).Delete(photo.ImageSourceFilePath);
                }

                RealmService.Instance.RealmInstance.Write(() =>
                {
                    CurrentObjet.PhotosList.Remove(photo);
                    RealmService.Instance.RealmInstance.Remove(photo);
                });

                OnObjetChanged();
            }
        }

        /// <summary>
        /// Ajouter un document dans l'objet courant.
        /// </summary>
        /// <param name="document">Document à inclure</param>
        public void AddDocument(Document document)
        {
            if (CurrentObjet == null)
            {
                throw new NullReferenceException("ObjectSessionService: Objet is null, can't add picture");
            }

            if (document == null)
            {
                throw new NullReferenceException("ObjectSessionService: Photo is null, can't add picture");
            }

            // Status 2 moves to 3 only when the added document has Type 1; for any other status or
            // type it is left unchanged.
            if (CurrentObjet.Status.Equals(2) && document.Type.Equals(1))
            {
                RealmService.Instance.RealmInstance.Write(() =>
                {
                    CurrentObjet.Status = 3;
                });
            }

            // The object's value and currency are overwritten only when the document carries both
            // a positive value and a currency; for example, Value 1500 with an empty Currency
            // changes nothing.
            if (document.Value > 0 && !string.IsNullOrEmpty(document.Currency))
            {
                RealmService.Instance.RealmInstance.Write(() =>
                {
                    CurrentObjet.Value = document.Value;
                    CurrentObjet.Currency = document.Currency;
                });
            }

            // The document is upserted on its own first, then linked into DocumentsList, in a
            // third write separate from the two above.
            RealmService.Instance.RealmInstance.Write(() =>
            {
                RealmService.Instance.RealmInstance.Add(document, update: true);
                CurrentObjet.DocumentsList.Add(document);
            });

            OnObjetChanged();
        }

        /// <summary>
        /// Changer le status de l'objet courant.
        /// </summary>
        /// <param name="NewStatus">Le nouveau status</param>
        public void ChangeStatus(int NewStatus)
        {
            // Zero is the only value rejected; any other int, including negative ones, is written
            // as is.
            if (NewStatus.Equals(0))
            {
                throw new ArgumentException("Can't go back to empty !");
            }

            // CurrentObjet must be open; no null check is made before the write.
            RealmService.Instance.RealmInstance.Write(() =>
                {
                    CurrentObjet.Status = NewStatus;
                });
            OnObjetChanged();
        }

        /// <summary>
        /// Writes the goal with no range check, then saves and notifies like every other mutator.
        /// </summary>
        public void ChangeGoal(int NewGoal)
        {
            RealmService.Instance.RealmInstance.Write(() =>
            {
                CurrentObjet.Goal = NewGoal;
            });
            OnObjetChanged();
        }

        /// <summary>
        /// Each delete helper below throws when no object is open and raises ObjetChanged on its
        /// own, so listeners may be told up to three times.
        /// </summary>
        public void DeleteCurrentObjet()
        {
            DeleteAllDocuments();
            DeleteAllPhotos();
            RealmService.Instance.RealmInstance.Write(() =>
            {
                RealmService.Instance.RealmInstance.Remove(CurrentObjet);
                // Cleared inside the transaction so the following OnObjetChanged skips its upsert
                // and only raises the event.
                CurrentObjet = null;
            });
            OnObjetChanged();
        }

        /// <summary>
        /// Called from the object-creation path with the server's categories. No ObjetChanged is
        /// raised here; the caller raises it once afterwards.
        /// </summary>
        public void SetCategories(IList<Category> categories)
        {
            RealmService.Instance.RealmInstance.Write(() =>
            {
                foreach (var category in categories)
                {
                    // A separate Category with only Id and Name is what gets upserted, while the
                    // incoming instance is the one added to CurrentObjet.Categories.
                    Category newCat = new Category
                    {
                        Id = category.Id,
                        Name = category.Name
                    };
                    RealmService.Instance.RealmInstance.Add(newCat, update: true);
                    CurrentObjet.Categories.Add(category);
                }
                // The object is upserted again in the same transaction so the new category links
                // are stored with it.
                RealmService.Instance.RealmInstance.Add(CurrentObjet, update: true);
            });
        }

        /// <summary>
        /// A null id is accepted and stored, leaving the object marked as not yet known to the
        /// server.
        /// </summary>
        public void SetId(int? id)
        {
            RealmService.Instance.RealmInstance.Write(() =>
            {
                CurrentObjet.Id = id;
                RealmService.Instance.RealmInstance.Add(CurrentObjet, update: true);
            });
        }
        
        public async Task RefreshObjetFromRalrimex()
        {
            // Only an object with status 2 that already has a server Id can be refreshed; anything
            // else throws before any dialog is shown.
            if(CurrentObjet.Status != 2 || !CurrentObjet.Id.HasValue) {
                throw new ArgumentException("Inutile de rafraîchir un objet qui n'est pas en cours d'expertise");
            }

            var progressDialog = UserDialogs.Instance.Loading(Loc.ObjetService_Refreshing, null, null, true);

            Objet returnObjet = null;
            // 0 means the call returned, 1 a web failure or a timeout, 2 an API failure.
            int error = 0;

            // Exceptions are turned into codes here so the overlay can be hidden and the alert
            // awaited after the try block; exception types not listed still escape.
            try
            {
                returnObjet = await RestService.Instance.GetObjet(CurrentObjet);
            }
            catch (WebException)
            {
                error = 1;
            }
            catch (TaskCanceledException)
            {
                error = 1;
            }
            catch (ApiException)
            {
                error = 2;
            }

            // In every branch the overlay is hidden before anything else runs.
            switch (error)
            {
                case 1:
                    progressDialog.Hide();
                    await UserDialogs.Instance.AlertAsync(Loc.ObjetService_Refreshing_ErrorWeb, Loc.Common_Error, Loc.Common_Ok);
                    break;
                case 2:
                    progressDialog.Hide();
                    await UserDialogs.Instance.AlertAsync(Loc.ObjetService_Refreshing_ErrorApi, Loc.Common_Error, Loc.Common_Ok);
                    break;
                default:
                    progressDialog.Hide();
                    // Local state changes only when the server reports status 3; any other
                    // returned status leaves the object and store untouched and raises no event.
                    if (returnObjet.Status == 3)
                    {
                        RealmService.Instance.RealmInstance.Write(() =>
                            {
                                CurrentObjet.Status = returnObjet.Status;
                                CurrentObjet.Value = returnObjet.Value;
                                CurrentObjet.Currency = returnObjet.Currency;
                            });
                            // Each non-null server document goes through AddDocument, which links
                            // it, may overwrite Value and Currency again, and raises ObjetChanged
                            // once per document. Its 2-to-3 rule does not fire because the status
                            // is already 3.
                            foreach (var doc in returnObjet.DocumentsList)
                            {
                                if (doc != null)
                                {
                                    AddDocument(doc);
                                }
                            }
                    }
                    break;
            }
        }

        public async Task SendCurrentObjetToRalrimexForExpertise()
        {
            // All three checks throw before the overlay appears, so callers must validate first to
            // avoid an unhandled exception.
            if (CurrentObjet == null)
            {
                throw new ArgumentException("Impossible d'envoyer un objet vide à Ralrimex pour expertise.");
            }

            if (CurrentObjet.PhotosList.Count < 3)
            {
                throw new ArgumentException("Impossible d'envoyer un objet ayant moins de 3 photos à Ralrimex pour expertise.");
            }

            // Sending is allowed only from statuses 0, 1 and 3.
            if (CurrentObjet.Status != 1 && CurrentObjet.Status != 3 && CurrentObjet.Status != 0)
            {
                throw new ArgumentException("Impossible d'envoyer l'objet à Ralrimex, car l'objet a un statut = " + CurrentObjet.Status);
            }

            //On utilise le HUD UserDialogs pour indiquer à l'utilisateur qu'une action est en cours et qu'il doit attendre avant de 
            //pouvoir continuer sa navigation
            var progress = UserDialogs.Instance.Loading(Loc.ObjetService_Sending, null, null, true);

            // Si l'objet n'a pas d'identifiant, c'est que l'objet n'a jamais été envoyé, on passe donc par la totale
            if (!CurrentObjet.Id.HasValue || (CurrentObjet.Id.HasValue && CurrentObjet.Status == 3))
            {
                try
                {
                    // ChangeGoal saves and raises ObjetChanged before any upload starts, so the
                    // goal is stored even if the later calls fail.
                    ChangeGoal(3);
                    // Each photo's server Id is written as soon as its upload succeeds, so after a
                    // failure a retry skips the photos that already went through.
                    await SendAllPhotos();
                    await SendToExpertise();
                }
                catch (ApiException)
                {
                    progress.Hide();
                    await UserDialogs.Instance.AlertAsync(Loc.ObjetService_Sending_ErrorApi, Loc.Common_Error, Loc.Common_Ok);
                }
                catch (WebException)
                {
                    progress.Hide();
                    await UserDialogs.Instance.AlertAsync(Loc.ObjetService_Sending_ErrorWeb, Loc.Common_Error, Loc.Common_Ok);
                }
                catch (TaskCanceledException)
                {
                    progress.Hide();
                    await UserDialogs.Instance.AlertAsync(Loc.ObjetService_Sending_ErrorWeb, Loc.Common_Error, Loc.Common_Ok);
                }

                progress.Hide();
            }
            // Sinon c'est qu'il faut juste le réenvoyer avec les photos en plus donc on passe par l'update
            else
            {
                // An Id of 0 counts as already sent on this path but as unsent in SendAllPhotos.
                // Example: photos with Ids null, 0 and 5 upload two photos on the full path and
                // one here.
                try
                {
                    foreach (var photo in CurrentObjet.PhotosList)
                    {
                        if (!photo.Id.HasValue)
                        {
                            await SendPhoto(photo);
                        }
                    }

                    await SendToExpertise();
                }
                catch (ApiException e)
                {
                    progress.Hide();
                    // On this path two alerts follow one another: first the exception's own code
                    // and message, then the localized text.
                    await UserDialogs.Instance.AlertAsync(e.ErrorCodeMessage + " " + e.Message, Loc.Common_Error, Loc.Common_Ok);
                    await UserDialogs.Instance.AlertAsync(Loc.ObjetService_Sending_ErrorApi, Loc.Common_Error, Loc.Common_Ok);
                }
                catch (WebException)
                {
                    progress.Hide();
                    await UserDialogs.Instance.AlertAsync(Loc.ObjetService_Sending_ErrorWeb, Loc.Common_Error, Loc.Common_Ok);
                }
                catch (TaskCanceledException)
                {
                    progress.Hide();
                    await UserDialogs.Instance.AlertAsync(Loc.ObjetService_Sending_ErrorWeb, Loc.Common_Error, Loc.Common_Ok);
                }

                progress.Hide();
            }

            // Raised whether the send succeeded or a handled error occurred.
            OnObjetChanged();
        }

        public async Task AddCategory()
        {
            Category newCategory = null;

            // A null Id is passed through unchanged to the REST call.
            newCategory = await RestService.Instance.AddCategory(CurrentObjet.Id);
            
            RealmService.Instance.RealmInstance.Write(() =>
            {
                RealmService.Instance.RealmInstance.Add(newCategory, update: true);
                CurrentObjet.Categories.Add(newCategory);
                // The object is upserted in the same transaction so the new category link is
                // stored with it.
                RealmService.Instance.RealmInstance.Add(CurrentObjet, update: true);
            });

            //On appelle le refresh des crédits (que l'on ignore une fois qu'on a fini pour pas attendre l'appel)
            UserSessionService.Instance.GetCredits();

            OnObjetChanged();
        }

        public async Task AddCategories()
        {
            // A null remaining count skips the limit check and is forwarded as null; only a known
            // count of zero or less stops the call.
            if (UserSessionService.Instance.User.RemainingAjouterPiece.HasValue && UserSessionService.Instance.User.RemainingAjouterPiece <= 0)
            {
                return;
            }

            List<Category> newCategories = null;

            newCategories = await RestService.Instance.AddCategories(CurrentObjet.Id, UserSessionService.Instance.User.RemainingAjouterPiece);

            RealmService.Instance.RealmInstance.Write(() =>
            {
                // Each category is upserted and linked; the object is upserted again inside the
                // loop, once per category.
                foreach (var category in newCategories)
                {
                    RealmService.Instance.RealmInstance.Add(category, update: true);
                    CurrentObjet.Categories.Add(category);
                    RealmService.Instance.RealmInstance.Add(CurrentObjet, update: true);
                }
            });

            //On appelle le refresh des crédits (que l'on ignore une fois qu'on a fini pour pas attendre l'appel)
            UserSessionService.Instance.GetCredits();

            OnObjetChanged();
        }

        private async Task SendObjetToRalrimexAPI()
        {
            Objet resultObjet = null;
            // Works on CurrentObjet, which CreateObjet sets beforehand; the returned object
            // provides the server Id and category list.
            resultObjet = await RestService.Instance.CreateObjet(CurrentObjet);
            SetId(resultObjet.Id);
            // SetId and SetCategories run in two separate transactions, so a failure in the second
            // leaves the Id already stored.
            SetCategories(resultObjet.Categories);
        }

        private async Task SendPhoto(Photo photo)
        {
            Photo resultPhoto = null;
            // If the upload throws, the photo keeps no Id and is picked up again on the next send.
            resultPhoto = await RestService.Instance.UploadPhoto(CurrentObjet, photo);

            RealmService.Instance.RealmInstance.Write(() =>
            {
                photo.Id = resultPhoto.Id;
                // The Id is written onto the local photo and the photo is upserted, which marks it
                // as sent for the skip checks in both send paths.
                RealmService.Instance.RealmInstance.Add(photo, update: true);
            });
        }

        private async Task SendAllPhotos()
        {
            foreach (var photo in CurrentObjet.PhotosList)
            {
                // A photo is skipped only with a non-zero Id; a null or 0 Id is uploaded. Uploads
                // run one after another in list order.
                if (photo.Id.HasValue && photo.Id != 0)
                {
                    continue;
                }

                await SendPhoto(photo);
            }
        }
        
        private async Task SendToExpertise()
        {
            EvaluateObjectResponse resultResponse = null;
            // The status becomes 2 only after the evaluation call returns, so a failed call leaves
            // the status as it was.
            resultResponse = await RestService.Instance.EvaluateObject(CurrentObjet);
            ChangeStatus(2);
            // With a null response the status still becomes 2, but the stored credit counters are
            // not changed.
            if (resultResponse != null)
            {
                UserSessionService.Instance.UpdateCredits(
                    resultResponse.RemainingSecuriserCredits,
                    resultResponse.RemainingExpertiserCredits,
                    resultResponse.RemaningValoriserCredits,
                    resultResponse.RemaningAjouterPieceCredits,
                    resultResponse.RemainingSecuriserTransportCredits,
                    resultResponse.RemainingExpertiserTransportCredits);
            }
        }

        #endregion

        #region Helpers to photos


        /// <summary>
        /// Renvoie TRUE si un fichier est déjà disponible pour la position demandée
        /// </summary>
        /// <param name="position">Position</param>
        /// <returns></returns>
        public bool ContainsPhotoPosition(string position) {
            // The exception carries no parameter name.
            if (CurrentObjet == null) {
                throw new ArgumentNullException ();
            }
            // The match is an exact string comparison on Position, across every category.
            if(CurrentObjet.PhotosList.Where(photo => photo.Position == position).Count() > 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Renvoie TRUE si un fichier est déjà disponible pour l'état de transport demandé
        /// </summary>
        /// <param name="transportStatus">État de transport</param>
        /// <returns></returns>
        public bool ContainsPhotoTransportStatus(string transportStatus) {
            // Also throws ArgumentNullException when the object's Type is not 2, even though
            // nothing is null in that case.
            if (CurrentObjet == null || CurrentObjet.Type != 2) {
                throw new ArgumentNullException();
            }
            if (CurrentObjet.PhotosList.Where(photo => photo.TransportStatus == transportStatus).Count() > 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Renvoie TRUE si l'objet possède moins de photos que le maximum défini dans la configuration par défaut
        /// </summary>
        /// <returns></returns>
        public bool CanTakePhotos() {
            if(CurrentObjet == null) {
                throw new ArgumentNullException();
            }

            // Each type compares a count with its own MaxPhotos constant; any type not listed
            // returns false.
            switch(CurrentObjet.Type) {
            case (int)ObjetTypes.EXPERTISER:
                // Photos whose Position is "DOC" are document scans and do not count toward the
                // limit.
                if (CurrentObjet.PhotosList.Where(photo => photo.Position != "DOC").Count() < MaxPhotos.EXPERTISER) {
                        return true;
                }
                return false;
            case (int)ObjetTypes.VALORISER:
                // The limit grows with the number of categories: with 2 categories it is twice
                // VALORISER_PER_ROOM, and with none it is zero, so no photo can be taken. Here
                // "DOC" photos are counted too.
                if (CurrentObjet.PhotosList.Count < MaxPhotos.VALORISER_PER_ROOM * CurrentObjet.Categories.Count) {
                        return true;
                }
                return false;
            case (int)ObjetTypes.SECURISER:
                if (CurrentObjet.PhotosList.Where(photo => photo.Position != "DOC").Count() < MaxPhotos.SECURISER_TRANSPORT) {
                        return true;
                }
                return false;
            default:
                return false;
            }
        }

        /// <summary>
        /// Renvoie TRUE si l'objet possède moins de documents que le maximum défini dans la configuration par défaut
        /// </summary>
        /// <returns></returns>
        public bool CanTakeDocuments() {
            if(CurrentObjet == null) {
                throw new ArgumentNullException();
            }
            // Documents are counted as photos whose Position is "DOC", not from DocumentsList, and
            // only the EXPERTISER type can accept them.
            switch(CurrentObjet.Type) {
                case (int)ObjetTypes.EXPERTISER:
                    if (CurrentObjet.PhotosList.Where(photo => photo.Position == "DOC").Count() < MaxPhotos.DOCUMENTS) {
                        return true;
                    }
                    return false;
                case (int)ObjetTypes.VALORISER:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Renvoie TRUE si l'objet curent ne possède pas encore les 4 photos pour la pièce numéro i
        /// </summary>
        /// <returns></returns>
        public bool CanTakeRoomPictures(int i) {
            // Relies on RemainingPictureForRoom returning a list, so it needs an open object.
            return RemainingPictureForRoom(i).Count() > 0;
        }

        /// <summary>
        /// Returns the sides among NORTH, SOUTH, WEST and EAST that category i does not yet have,
        /// or null when no object is open.
        /// </summary>
        public List<string> RemainingPictureForRoom(int i) {
            if(CurrentObjet != null) {
                if(CurrentObjet.PhotosList == null || CurrentObjet.PhotosList.Count == 0) {
                    return new List<string>() {
                        "NORTH", "SOUTH", "WEST", "EAST"
                    };
                }
                // Only photos whose Category equals i are considered; photos of other rooms never
                // reduce the list.
                var alreadyTaken = CurrentObjet.PhotosList.Where(photo => photo.Category == i);
                var remaining = new List<string>();
                remaining.Add("NORTH");
                remaining.Add("SOUTH");
                remaining.Add("WEST");
                remaining.Add("EAST");
                // Example: category 2 holding NORTH, NORTH and EAST gives SOUTH and WEST; the
                // second NORTH is skipped by the Contains check, and positions outside the four
                // sides are ignored.
                foreach(var taken in alreadyTaken) {
                    if(remaining.Contains(taken.Position)) {
                        remaining.Remove(taken.Position);
                    }
                }

                return remaining;
            }
            return null;
        }

        public bool ReadyToSend() {
            // Completeness is judged by counting distinct values, so duplicate shots of one angle
            // never count twice.
            if(CurrentObjet.Type == (int)ObjetTypes.EXPERTISER) {
                var alreadyTaken = new List<string>();
                foreach(var taken in CurrentObjet.PhotosList) {
                    if(!alreadyTaken.Contains(taken.Position)) {
                        alreadyTaken.Add(taken.Position);
                    }
                }
                // Example: positions NORTH, NORTH and SOUTH give 2 distinct values, so the object
                // is not ready; a third distinct position makes it ready.
                if(alreadyTaken.Count >= 3) {
                    return true;
                }

            } else if(CurrentObjet.Type == (int)ObjetTypes.VALORISER) {
                bool readyToSend = true;
                foreach(var cat in CurrentObjet.Categories) {
                    var photos = CurrentObjet.PhotosList.Where(photo => photo.Category == cat.Id);
                    var alreadyTaken = new List<string>();
                    foreach(var photo in photos) {
                        if(!alreadyTaken.Contains(photo.Position)) {
                            alreadyTaken.Add(photo.Position);
                        }
                    }
                    // A category with no photos does not block sending, but one with 1 to 3
                    // distinct sides does; with no categories at all the loop never runs and the
                    // method returns true.
                    if(alreadyTaken.Count >= 4 || photos.Count() == 0) {
                        readyToSend = readyToSend && true;
                    } else {
                        readyToSend = false;
                    }
                }

                return readyToSend;
            } else if(CurrentObjet.Type == (int)ObjetTypes.SECURISER) {
                var alreadyTaken = new List<string>();
                foreach(var taken in CurrentObjet.PhotosList) {
                    if(!alreadyTaken.Contains(taken.TransportStatus)) {
                        alreadyTaken.Add(taken.TransportStatus);
                    }
                }
                // Here distinctness is by TransportStatus rather than Position, and 3 distinct
                // statuses are required.
                if(alreadyTaken.Count >= 3) {
                    return true;
                }
            }
            // Reached when the EXPERTISER or SECURISER threshold is not met, or for any other
            // object type.
            return false;
        }
        #endregion
    }
}
