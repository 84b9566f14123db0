// Stand-in for Unity Gaming Services (Unity.Services.Core, Unity.Services.Authentication, Unity.Services.Vivox):
// initializing and signing in finish at once; the voice service's device lists hold what the host adds.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState
    {
        Uninitialized,
        Initializing,
        Initialized
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        public static Task InitializeAsync()
        {
            // Goes straight to Initialized and never passes through Initializing.
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new();

        public bool IsAuthorized { get; private set; }

        public Task SignInAnonymouslyAsync()
        {
            IsAuthorized = true;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Vivox
{
    public class VivoxInputDevice
    {
        public VivoxInputDevice(string deviceName) => DeviceName = deviceName;

        public string DeviceName { get; }
    }

    public class VivoxOutputDevice
    {
        public VivoxOutputDevice(string deviceName) => DeviceName = deviceName;

        public string DeviceName { get; }
    }

    public class VivoxService
    {
        public static VivoxService Instance { get; } = new();

        public bool IsLoggedIn { get; private set; }
        public List<VivoxInputDevice> AvailableInputDevices { get; } = new();
        public List<VivoxOutputDevice> AvailableOutputDevices { get; } = new();
        public VivoxInputDevice ActiveInputDevice { get; private set; }
        public VivoxOutputDevice ActiveOutputDevice { get; private set; }

        public Task InitializeAsync() => Task.CompletedTask;

        public Task LoginAsync()
        {
            IsLoggedIn = true;
            return Task.CompletedTask;
        }

        public Task LogoutAsync()
        {
            IsLoggedIn = false;
            return Task.CompletedTask;
        }

        public Task SetActiveInputDeviceAsync(VivoxInputDevice device)
        {
            ActiveInputDevice = device;
            return Task.CompletedTask;
        }

        public Task SetActiveOutputDeviceAsync(VivoxOutputDevice device)
        {
            ActiveOutputDevice = device;
            return Task.CompletedTask;
        }
    }
}
