namespace ZalvaTro.Contracts.Players
{
    /// <summary>
    /// Anything a script can address by its friendly name.
    /// </summary>
    public interface IAnyPlayer
    {
        string FriendlyName { get; }
    }

    /// <summary>
    /// Script commands for one piece of content: media, fields, routes, popups, zoom and pan.
    /// Every method returns whether the command succeeded.
    /// </summary>
    public interface IContentPlayer : IAnyPlayer
    {
        /// <summary>
        /// The owner gives the player its item's friendly name.
        /// </summary>
        new string FriendlyName { get; set; }

        /// <summary>
        /// Arguments come in as script text throughout this interface. Each implementation parses
        /// them and reports bad text by returning false.
        /// </summary>
        bool SetArgument(string name, string value);
        bool PrintFromScript(string[] args);
        bool HighlightRows(string[] args);
        string AccessUrl(object url);
        /// <summary>
        /// Returns nothing, so its result cannot reach the script the way AccessUrl's does.
        /// </summary>
        void AccessUrlAsync(object url);

        /// <summary>
        /// Takes a whole statement, while SeekBy and SeekTo take time code text.
        /// </summary>
        bool Seek(IScriptStatement statement);
        bool SeekBy(string timeCode);
        bool SeekTo(string timeCode);
        bool Play();
        bool Stop();
        bool Pause();
        bool TogglePlay();
        bool ToggleMute();
        bool SetMute(string val);
        bool SetBalance(string val);
        bool SetVolume(string val);

        /// <summary>
        /// The Field commands mirror the playback commands above, each addressed by a label and a
        /// set of bands.
        /// </summary>
        bool FieldSeekTo(string label, string timeCode, string[] bands);
        bool FieldSeekBy(string label, string timeCode, string[] bands);
        bool FieldPlay(string label, string[] bands);
        bool FieldTogglePlay(string label, string[] bands);
        bool FieldStop(string label, string[] bands);
        bool FieldPause(string label, string[] bands);
        bool FieldToggleMute(string label, string[] bands);
        bool FieldSetMute(string label, string val, string[] bands);
        bool FieldSetBalance(string label, string val, string[] bands);
        bool FieldSetVolume(string label, string val, string[] bands);

        bool ShowRoute(string[] args);
        bool PauseRoute();
        bool ResumeRoute();
        bool ClearRoute();
        bool ShowPopup(string regionName, string breadcrumbIndex, string x, string y, string alignment, string offsetX, string offsetY);
        bool HidePopup(string regionName);

        /// <summary>
        /// The zoom, pan and rotate commands all end with the same animated, duration and easing
        /// trio.
        /// </summary>
        bool ScaleToFit(bool animated, string duration, string easing);
        bool PanTo(string x, string y, string floor, bool animated, string duration, string easing);
        bool PanToBreadcrumb(string breadcrumbIndex, bool animated, string duration, string easing);
        bool ZoomBy(string factor, bool animated, string duration, string easing);
        bool ZoomTo(string scale, bool animated, string duration, string easing);
        bool ZoomToBreadcrumb(string scale, string breadcrumbIndex, bool animated, string duration, string easing);
        bool ZoomAboutPoint(string scale, string x, string y, string floor, bool animated, string duration, string easing);
        bool ZoomToPoint(string scale, string x, string y, string floor, bool animated, string duration, string easing);
        /// <summary>
        /// Takes two corners, not a width and height.
        /// </summary>
        bool ZoomToRect(string x1, string y1, string x2, string y2, string floor, bool animated, string duration, string easing);
        bool RotateBy(string amount, bool animated, string duration, string easing);
        bool RotateTo(string amount, bool animated, string duration, string easing);
        /// <summary>
        /// Returns void, so an unreadable value cannot be reported back.
        /// </summary>
        void SetMaxZoom(string max);
    }

    /// <summary>
    /// Script commands for a region: playback of its content, placement, size, angle and motion.
    /// </summary>
    public interface IRegionPlayer : IAnyPlayer
    {
        /// <summary>
        /// This is a separate member from FriendlyName, and the two may differ.
        /// </summary>
        string Name { get; }

        bool StartRegion();
        bool StopRegion();
        void Advance(bool canWrap);
        void Rewind(bool canWrap);
        void RestartSequence();
        /// <summary>
        /// Unlike the template version, the region is implied here, so only content and arguments
        /// are passed.
        /// </summary>
        bool PlayContentFromScript(string contentName, string contentArgumentText);
        bool RaiseScriptRequested(IScriptStatement statement);
        void ResetRegionDefaults();

        bool SetLeft(string argValue);
        bool SetTop(string argValue);
        bool SetRight(string argValue);
        bool SetBottom(string argValue);
        bool SetWidth(string argValue);
        bool SetHeight(string argValue);
        bool SetAngle(string argValue);
        bool SetZIndex(string argValue);
        void ClearLeft();
        void ClearTop();
        void ClearWidth();
        void ClearHeight();
        void ClearAngle();
        void ClearZIndex();

        bool SetOrigin(string originLeft, string originTop);
        bool SetOriginLeft(string argValue);
        bool SetOriginTop(string argValue);
        bool CenterOrigin();

        bool SetLinearVelocity(string argX, string argY);
        bool SetAngularVelocity(string argValue);
        bool SetCanDrag(string argValue);
        bool SetCanRotate(string argValue);
        bool SetCanSize(string argValue);
        bool SetCanZoom(string argValue);

        bool AnimateTo(string left, string top, string width, string height, string angle, string duration, string easing);
        bool AnimateBy(string left, string top, string width, string height, string angle, string duration, string easing);
    }

    /// <summary>
    /// Script commands for a template.
    /// </summary>
    public interface ITemplatePlayer : IAnyPlayer
    {
        string Name { get; }

        /// <summary>
        /// The region is named first here, and in PushContent it comes second.
        /// </summary>
        bool PlayContentFromScript(string regionName, string contentFriendlyName, string contentArgumentText);
        bool PushContent(string contentName, string regionName, string contentArgumentText);
        bool PopContent();
        void Restart();
    }

    /// <summary>
    /// Script commands for the playlist: templates, variables, channels, messages and the player
    /// itself.
    /// </summary>
    public interface IPlaylistPlayer
    {
        /// <summary>
        /// This interface does not extend IAnyPlayer, so the playlist is not addressed by a
        /// friendly name.
        /// </summary>
        bool ExecuteCommand(string[] args);
        void Restart();
        bool RestartMainDeployment();
        void ResetIdleTimer();
        bool ReaderId(string id);

        /// <summary>
        /// The scheduled template with that name; actualIndex is the index used.
        /// </summary>
        object FindScheduledTemplate(string templateName, int requestedIndex, out int actualIndex);
        /// <summary>
        /// Takes a format guid and an index, not the template name that FindScheduledTemplate looks
        /// up.
        /// </summary>
        void PlayTemplate(string templateFormatGuid, int templateIndex);

        bool SetVariable(string name, string value);
        bool UnsetVariable(string name);
        bool ToggleVariable(string name);
        /// <summary>
        /// Persistent variables have their own set, unset and toggle commands, separate from the
        /// plain ones above.
        /// </summary>
        bool SetPersistentVariable(string name, string value);
        bool UnsetPersistentVariable(string name);
        bool TogglePersistentVariable(string name);

        bool SetChannel(string channelId);
        /// <summary>
        /// The duration and end time arrive as text, like every other script argument.
        /// </summary>
        bool SetChannel(string channelId, string durationString, string endTimeString);
        bool SetLanguage(string language);

        bool Download(string url, string downloadfileName, string title, string description);
        bool LaunchApp(string app, string[] args);
        bool LogReportData(string[] args);
        bool SendMailFromScript(string[] args);
        bool SpeakFromScript(string[] args);
        bool ShowToast(string message, string length, string location);
        /// <summary>
        /// The title, showOverApp, tag and sound arguments match the fields of the same names on
        /// FCMNotification.
        /// </summary>
        bool ShowNotification(string title, string message, bool showOverApp, string tag, string sound);
    }
}
