/*
 * The stream's player as the rest of the app sees it: the item playing now, when Escape was last pressed, and
 * who to tell when the stream goes back to the profile it was opened from.
 */
using System;

namespace Welratra.Model
{
    public class PlayerModel : SimpleSingleton<PlayerModel>
    {
        public float LastEscPressTime;
        public Action OnGoingBackToProfile;

        public VideoPlayerHandler CurrentPlayer { get; private set; }

        public void SetCurrentPlayer(VideoPlayerHandler player)
        {
            CurrentPlayer = player;
        }
    }
}
