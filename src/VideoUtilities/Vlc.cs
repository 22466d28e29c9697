using LibVLCSharp;
using System;
using System.Threading;
using UnityEngine;

namespace VideoUtilities
{
    /// <summary>
    /// Classe VLC
    /// </summary>
    public class Vlc : MonoBehaviour
    {
        public int Id { get; set; }
        public LibVLC LibVLC { get; set; }
        public MediaPlayer Player { get; set; }
        public Media Media { get; set; }

        // Ajouter un événement au VLC à gérer
        public event EventHandler<VlcEventArgs> VlcEvent;

        protected void OnVlcEvent(VlcEventArgs args)
        {
            VlcEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Initialisation du Player VLC
        /// </summary>
        public void Init(int id)
        {
            // Init must run before OpenMedia, which uses the LibVLC and Player created here.
            Id = id;
            // Initialiser LibVLC
            Core.Initialize(Application.dataPath);
            // Créer une instance de LibVLC
            LibVLC = new LibVLC("--no-osd", "--video-filter=adjust", "--brightness=1.0255", "--gamma=2.2");
            // Créer une instance de MediaPlayer
            Player = new MediaPlayer(LibVLC);
            // Attacher un gestionare d'événements EndReached POUR VLC
            Player.EndReached += (sender, args) =>
            {
                // Handlers run on a pool thread, off both the libVLC event thread and the Unity
                // main thread, so they must not call Unity APIs directly.
                ThreadPool.QueueUserWorkItem(_ => OnVlcEvent(new VlcEventArgs(Id, VlcEventArgs.VlcEventTypes.EndReached, args)));
            };
        }

        private void OnDisable()
        {
            // Détacher le gestionnaire d'événements EndReached
            Player.EndReached -= (sender, args) =>
            {
                OnVlcEvent(new VlcEventArgs(Id, VlcEventArgs.VlcEventTypes.EndReached, args));
            };

            // Libérer les ressources
            Player?.Stop();
            // Player is disposed before the LibVLC it was created from.
            Player?.Dispose();
            Player = null;
            LibVLC?.Dispose();
            LibVLC = null;
        }

        /// <summary>
        /// FromLocation reads mrl as a location such as a URL, not a plain file path. Each call
        /// replaces the media being played.
        /// </summary>
        public void OpenMedia(string mrl)
        {
            // Créer un fichier Media 
            var media = new Media(LibVLC, mrl, FromType.FromLocation);
            // Mettre en lecture la source ajoutée
            Player.Play(media);
        }


        /// <summary>
        /// Event ajouté pour VLC
        /// </summary>
        public class VlcEventArgs : EventArgs
        {
            public int Id;

            public VlcEventTypes VlcEventType { get; set; }
            public EventArgs Args { get; set; }


            public enum VlcEventTypes
            {
                Buffering,
                Opening,
                EncounteredError,
                EndReached,
                Playing,
                Stopped,
                TimeChanged,
                Vout
            }

            public VlcEventArgs(int id, VlcEventTypes vlcMediaPlayerEventType, EventArgs args)
            {
                Id = id;
                VlcEventType = vlcMediaPlayerEventType;
                Args = args;
            }
        }
    }
}
