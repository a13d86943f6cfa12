using System;
using System.Net.Http.Headers;
using System.ComponentModel;

namespace PhoneFlash.Services
{
    /// <summary>
    /// Manages the state of the current user, including their token, credits, and username.
    /// </summary>
    public class UserState : INotifyPropertyChanged
    {
        private static UserState _instance;
        /// <summary>
        /// Created on first access; the private constructor keeps it the only instance.
        /// </summary>
        public static UserState Instance => _instance ??= new UserState();
        private UserState() { }

        /// <summary>
        /// Occurs when the number of credits changes.
        /// </summary>
        public event Action<int> CreditsChanged;

        /// <summary>
        /// Occurs when the total number of burns changes.
        /// </summary>
        public event Action<int> TotalBurnsChanged;

        /// <summary>
        /// Occurs when the unsynced state changes.
        /// </summary>
        public event Action<bool> HasUnsyncedChanged;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Gets or sets the username of the current user.
        /// </summary>
        public string Username { get; set; }

        private string _token;

        /// <summary>
        /// Gets or sets the authentication token of the current user.
        /// </summary>
        public string Token
        {
            get => _token;

            // Setting the token raises no change events, unlike Credits, TotalBurns and
            // HasUnsynced.
            set
            {
                _token = value;
            }
        }

        private int _credits;

        /// <summary>
        /// Gets or sets the number of credits the current user has.
        /// </summary>
        public int Credits
        {
            get => _credits;
            set
            {
                // Events fire only on an actual change; the typed event runs before
                // PropertyChanged.
                if (_credits != value)
                {
                    _credits = value;
                    CreditsChanged?.Invoke(_credits);
                    OnPropertyChanged(nameof(Credits));
                }

            }
        }

        private int _totalBurns;

        /// <summary>
        /// Gets or sets the total number of burns performed by the current user.
        /// </summary>
        public int TotalBurns
        {
            get => _totalBurns;
            set
            {
                if (_totalBurns != value)
                {
                    _totalBurns = value;
                    TotalBurnsChanged?.Invoke(_totalBurns);
                    OnPropertyChanged(nameof(TotalBurns));
                }
            }
        }

        private bool _hasUnsynced;

        /// <summary>
        /// Gets or sets a value indicating whether the user has unsynced data.
        /// </summary>
        public bool HasUnsynced
        {
            get => _hasUnsynced;
            set
            {
                if (_hasUnsynced != value)
                {
                    _hasUnsynced = value;
                    HasUnsyncedChanged?.Invoke(_hasUnsynced);
                    OnPropertyChanged(nameof(HasUnsynced));
                }

            }
        }

        /// <summary>
        /// Updates the user state with the provided credits, total burns, and token.
        /// </summary>
        /// <param name="credits">The new number of credits.</param>
        /// <param name="totalBurns">The new total number of burns.</param>
        /// <param name="token">The new authentication token.</param>
        public void UpdateFromServer(int credits, int totalBurns, string? token = null)
        {
            Credits = credits;
            TotalBurns = totalBurns;
            // A null or empty token keeps the current one.
            if (!string.IsNullOrEmpty(token)) Token = token;
        }

        /// <summary>
        /// Resets the user state to default values.
        /// </summary>
        public void Reset()
        {
            // Token and Username change silently; TotalBurns and Credits notify only if they were
            // nonzero. HasUnsynced is left as it is.
            Token = null;
            Username = null;
            TotalBurns = 0;
            Credits = 0;
        }
    };
}
