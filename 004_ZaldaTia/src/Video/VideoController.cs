/*
 * Controller for the video module. It keeps the session, the data layer and an optional external
 * browser, and hands out view models by view id. It sends assistance requests as transactions
 * shown in a progress view. It sends a task to joining, an auto-join countdown or a status alert.
 * State is shared: JoinMeeting(Task) stores currentMeeting, which GetVideoUrl and the
 * parameterless JoinMeeting read afterwards. For that reason the task overload must run first, and
 * logout clears the meeting again.
 */
using System;
using VelriRen.App;
using VelriRen;
using VelriRen.Session;
using VelriRen.Util;

using PeldeVan.Fhir.Data;
using ZaldaTia.Queries;

namespace ZaldaTia.Video {
    public class VideoController : ModuleController, ISessionModule {

        /// <summary>
        /// These view ids are matched in GetViewModel and compared with Gui.CurrentViewId.
        /// </summary>
        public const string MODULE_ID = "Video";
        public const string VIDEO_MENU = "videoMenu";
        public const string REQLIST_VIEW = "videoReqList";
        public const string REQUEST_VIEW = "videoRequest";
        public const string TRANS_VIEW = "videoTrans";
        public const string VIDEO_FRAME = "videoFrame";
        public const string AUTOJOIN_VIEW = "autoJoin";
        public const string WEB_VIEW = "videoWeb";

        /// <summary>
        /// Boolean read from the persistent handle named MODULE_ID. It is false when unset.
        /// </summary>
        public const string CONF_AUTOSTART = "autoStart";
        
        private SessionAuth session;

        private IDataLayer dataLayer;

        private IVideoBrowser videoBrowser;

        /// <summary>
        /// Set only for in-progress tasks in JoinMeeting(Task). It is null before that and after
        /// logout.
        /// </summary>
        private VideoMeeting currentMeeting;

        /// <summary>
        /// Non-null only while a request transaction is open. OnClose sets it back to null.
        /// </summary>
        private TransactionState requestState;

        private VideoMenuVM videoMenu;

        public VideoController (DralavanApp app, ModuleDef def) : base(app, def) {
            // The menu view model is built once and reused, so its task selection survives between
            // showings.
            videoMenu = new VideoMenuVM(this, VIDEO_MENU);
            videoMenu.Color = "#023620";
        }

        public void SetVideoBrowser(IVideoBrowser vb) {
            videoBrowser = vb;
        }

        // Gets the screen name used in the video call
        public string GetDisplayName() {
            // Gives null when there is no session or no full name.
            if (session?.UserFullname == null) return null;
            return session.UserFullname;
        }

        public string GetVideoUrl() {
            // Any missing link in the chain gives null, which makes JoinMeeting skip the browser
            // call.
            return currentMeeting?.videonor?.participantRoomUrl;
        }

        public void OnLogin(SessionAuth sa, ISessionData sd) {
            this.session = sa;
        }

        public void OnSessionUpdate(SessionAuth sa, ISessionData sd) {
            this.session = sa;
        }

        public void OnDataLayer(IDataLayer dl) {
            dataLayer = dl;
        }

        /// <summary>
        /// Only session data is dropped. The video browser and the menu view model stay for the
        /// next login.
        /// </summary>
        public void OnLogout(bool clearPersisted) {
            dataLayer = null;
            session = null;
            currentMeeting = null;
        }

        public override IDataLayer GetDataLayer() {
            return dataLayer;
        }

        /// <summary>
        /// The menu is the one shared instance. The request list and the request form get a fresh
        /// view model on every call, and other ids go to the base class.
        /// </summary>
        public override DralavanViewModel GetViewModel(string viewId) {
            if (viewId == VIDEO_MENU) {return videoMenu;}
            if (viewId == REQLIST_VIEW) {return new RequestListVM(this, REQLIST_VIEW);}
            if (viewId == REQUEST_VIEW) {return new RequestVM(this, REQUEST_VIEW);}
            return base.GetViewModel(viewId);
        }

        /// <summary>
        /// The proposed time is passed on as the raw string given, with no parsing or checks.
        /// </summary>
        public void RequestMeeting(string subj, string time) {
            AssistanceRequest ar = new AssistanceRequest {
                type = AssistanceRequestType.VIDEO,
                reason = subj,
                proposedTime = time,
            };

            this.requestState = new TransactionState (ProcessState.INDETERMINATE, RequestAssistance.NAME, this) {
                StatusText = HealthStrings.video_request_sending,
                Status = ProcessState.RUNNABLE,
            };
            
            // Gets a data layer but doesn't use it. Each call builds a new RequestAssistance that
            // carries the same request.
            this.requestState.MakeTransaction = delegate (IDataLayer dl) {
                return new RequestAssistance() {
                    RequestInput = ar,
                    ErrorMessage = null,
                };
            };

            this.requestState.OnSuccess = delegate (ProcessState ps) {
                this.Log.Info("Assistance request sent successfully");
                ps.StatusText = HealthStrings.video_request_sent;
            };

            requestState.OnError = delegate (ProcessState ps) {
                ps.StatusText = HealthStrings.video_request_error;
            };

            // On success or cancel alike, it removes the progress view and clears requestState.
            // The cancel message is logged only when success is false.
            requestState.OnClose = delegate (State ps, bool success) {
                if (!success) log.Info("Assistance request was cancelled");
                Gui.RemoveView(TRANS_VIEW);
                this.requestState=null;
            };

            this.requestState.Run();

            ProcessVM vm = new ProcessVM(this, TRANS_VIEW, null);
            vm.SetState(requestState);

            // When the request form is on screen, the progress view takes its place. From anywhere
            // else, it opens as a modal overlay.
            if (Gui.CurrentViewId == REQUEST_VIEW) {
                Gui.ReplaceView(vm, REQUEST_VIEW);
            } else {
                Gui.RequestView(vm, ViewMode.MODAL_OVERLAY);
            }

        }

        /// <summary>
        /// The meeting check comes before the status check, so even a completed task without a
        /// meeting throws. Any status other than the three named, null included, shows the planned
        /// alert.
        /// </summary>
        public void JoinMeeting(Task task) {
            if (task.videoMeeting == null) {
                throw new InvalidOperationException("Task has no video meeting");
            }
            if (task.status == "in-progress") {
                currentMeeting = task.videoMeeting;
                // With the autoStart setting the meeting is joined after a countdown that can be cancelled
                if (App.GetPersistentProperties().GetHandle(MODULE_ID).GetBoolean(CONF_AUTOSTART, false)) {
                    Gui.RequestView(new AutojoinViewModel(this, AUTOJOIN_VIEW), ViewMode.MODAL_OVERLAY);
                    return;
                }
                JoinMeeting();
            } else if (task.status == "completed") {
                Gui.ShowAlert(HealthStrings.video_video_title, HealthStrings.video_state_completed, LibStrings.common_button_ok);
            } else if (task.status == "cancelled") {
                Gui.ShowAlert(HealthStrings.video_video_title, HealthStrings.video_state_cancelled, LibStrings.common_button_ok);
            } else {
                Gui.ShowAlert(HealthStrings.video_video_title, HealthStrings.video_state_planned, LibStrings.common_button_ok);
            }
        }

        /// <summary>
        /// With a browser set, it opens the room URL with the display name added and does nothing
        /// when there is no URL. Without a browser, it opens the in-app web view instead.
        /// </summary>
        public void JoinMeeting () {
            if (videoBrowser != null) {
                string url = GetVideoUrl();
                if (url != null) {
                    videoBrowser.OpenUrl(VideoWebVM.VideoUrl(url, GetDisplayName()));
                }
            } else {
                Gui.RequestView(new VideoWebVM(this, WEB_VIEW), ViewMode.MODAL_OVERLAY);
            }
        }

        public void FetchTask(string taskId) {
            // Expects exactly "type/id". For example, "Task/42" selects "42", while "42" or
            // "a/b/c" only logs a warning. A null taskId throws here.
            string[] ref_parts = taskId.Split('/');
            if (ref_parts.Length != 2) {
                base.Log.Warn("Could not parse task reference $", taskId);
                return;
            }
            
            videoMenu.SelectTask(ref_parts[1]);

            string curViewId = Gui.CurrentViewId;
            // The menu is not pushed over the web view or the auto-join countdown, so an open call
            // or countdown stays on top.
            if (curViewId != WEB_VIEW && curViewId != AUTOJOIN_VIEW) {
                Gui.RequestView(VIDEO_MENU, ViewMode.MODAL_OVERLAY);
            }
        }
    }
}
