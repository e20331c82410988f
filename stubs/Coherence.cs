// Stand-in for the networking runtime and its online service: not the runtime, only the members
// that 002 calls. The service (CloudService) keeps regions, rooms, worlds and simulators in
// memory; connecting succeeds while it is up and fails with a ConnectionException while it is down.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Coherence.Common;
using Coherence.Connection;
using Coherence.Runtime;
using Coherence.Simulator;
using UnityEngine;
using UnityEngine.Events;

namespace Coherence.Common
{
    public static class CloudService
    {
        public static bool isUp = true;
        public static readonly List<string> regions = new List<string>();
        public static readonly List<RoomData> rooms = new List<RoomData>();
        public static readonly List<WorldData> worlds = new List<WorldData>();
        public static readonly List<SimulatorInfo> simulators = new List<SimulatorInfo>();

        /// <summary>While set, room requests wait for AnswerHeldRequests, as requests in flight.</summary>
        public static bool holdRequests;
        private static readonly List<Action> held = new List<Action>();

        /// <summary>The room requests made since Reset.</summary>
        public static int requests;

        public static void Reset()
        {
            isUp = true;
            holdRequests = false;
            requests = 0;
            regions.Clear();
            rooms.Clear();
            worlds.Clear();
            simulators.Clear();
            held.Clear();
        }

        public static void AnswerHeldRequests()
        {
            var answers = held.ToArray();
            held.Clear();
            Array.ForEach(answers, answer => answer());
        }

        internal static void CheckUp()
        {
            if (!isUp) throw new ConnectionException(ConnectionExceptionCode.ServerUnavailable, "The service is down");
        }

        internal static Task Request(Action answer, CancellationToken token)
        {
            var source = new TaskCompletionSource();
            requests++;
            token.Register(() => source.TrySetCanceled(token));
            held.Add(() => { answer(); source.TrySetResult(); });
            if (!holdRequests) AnswerHeldRequests();
            return source.Task;
        }

        /// <summary>No region names every region; a region is named in lower case.</summary>
        internal static bool InRegion(string itemRegion, string region) => string.IsNullOrEmpty(region) || itemRegion == region.ToLower();
    }
}

namespace Coherence.Core
{
    public class VersionInfo
    {
    }
}

namespace Coherence.Connection
{
    public readonly record struct ClientID(uint id);

    public enum ConnectionCloseReason { GracefulClose }

    public enum CloseReason { RoomNotFound }

    public enum ConnectionExceptionCode { InternalError, ServerUnavailable }

    public class ConnectionException : Exception
    {
        public ConnectionException(ConnectionExceptionCode code, string reason, RequestException exception = null) : base(reason)
        {
            Code = code;
            Reason = reason;
            Exception = exception;
        }

        public ConnectionExceptionCode Code { get; }
        public string Reason { get; }
        public Optional<RequestException> Exception { get; }
    }

    public readonly struct Optional<T>
    {
        private readonly T value;

        public Optional(T value) => this.value = value;

        public static implicit operator Optional<T>(T value) => new Optional<T>(value);

        public void IfExists<TResult>(Func<T, TResult> action)
        {
            if (value != null) action(value);
        }

        public bool TryTo(out T result) => (result = value) != null;
        public void GetValueOrDefault(out T result) => result = value;
    }

    public record EndpointData : SimulatorConfig
    {
        public string region;
        public string coordinatorURL;

        public bool HasCustomCoordinator => coordinatorURL != null;
        public string CloudRegion => region;

        public static EndpointData AsRegion(string region) => new EndpointData { region = region };
        public string AsRegion() => region;

        /// <summary>An address: a coordinator URL, or else a cloud region.</summary>
        public static implicit operator EndpointData(string address) => address.Contains("://") ? new EndpointData { coordinatorURL = address } : AsRegion(address);

        /// <summary>The first region of the service that hosts a world.</summary>
        public static async Task<EndpointData> AsAvailableRegion()
        {
            CloudService.CheckUp();
            var region = CloudService.regions.FirstOrDefault(r => CloudService.worlds.Any(w => w.Region == r));
            return region != null ? AsRegion(region) : throw new ConnectionException(ConnectionExceptionCode.InternalError,
                "No region available", new RequestException(Exceptions.Call.GET_A_REGION));
        }
    }

    public class ClientConnection : IClient
    {
        private static uint lastClientId;
        private readonly Toolkit.CoherenceMonoBridge bridge;

        public ClientConnection(Toolkit.CoherenceMonoBridge bridge)
        {
            this.bridge = bridge;
            Rooms = new Rooms(this);
        }

        public SimulatorConfig Simulator { get; set; }
        public Rooms Rooms { get; }
        public SimulatorGenerator SimulatorGenerator { get; set; } = new SimulatorGenerator();
        public Optional<EndpointData> AttemptedEndpoint { get; private set; }
        public EndpointData LoggedEndpoint { get; internal set; }
        public bool IsConnected { get; private set; }

        /// <summary>Connects again to the endpoint last attempted.</summary>
        public Task Connect(CancellationToken token)
        {
            AttemptedEndpoint.TryTo(out var endpoint);
            return token.IsCancellationRequested ? Task.FromCanceled(token) : Connect(endpoint);
        }

        internal async Task Connect(EndpointData endpoint)
        {
            AttemptedEndpoint = endpoint;
            try
            {
                CloudService.CheckUp();
            }
            catch (ConnectionException exception)
            {
                bridge.onConnectionError.Invoke(exception);
                throw;
            }

            IsConnected = true;
            bridge.onConnected.Invoke(new ClientID(++lastClientId));
        }

        public void Disconnect()
        {
            if (!IsConnected) return;
            IsConnected = false;
            bridge.onDisconnected.Invoke(ConnectionCloseReason.GracefulClose);
        }
    }
}

namespace Coherence.Simulator
{
    public record SimulatorConfig
    {
        public CredentialsAsset CredentialsAsset { get; set; }
    }

    public record PartySimulatorConfig : SimulatorConfig;

    public class SimulatorGenerator
    {
        public int SimulatorSlot { get; set; }
        public CredentialsAsset CredentialsAsset { get; set; }
        public string PreferredCloudRegion { get; set; }
    }
}

namespace Coherence.Runtime
{
    public interface IClient
    {
    }

    public class CredentialsAsset
    {
        public string AssetPath { get; set; }
        public string CloudApp { get; set; }
    }

    public static class Exceptions
    {
        public enum Call { GET_A_REGION }
    }

    public record RequestResult(Exceptions.Call Call);

    public class RequestException : Exception
    {
        public RequestException(Exceptions.Call call) : base(call.ToString()) => Result = new RequestResult(call);
        public RequestResult Result { get; }
    }

    public record RoomData
    {
        public string Name { get; set; }
        public int PlayerLimit { get; set; }
        public int ConnectedPlayers { get; set; }
        public string QualifiedName { get; set; }
        public string Region { get; set; }
    }

    public record WorldData
    {
        public string Region { get; set; }
    }

    public struct RoomsResponse
    {
        public List<RoomData> Room;
    }

    public struct WorldsResponse
    {
        public List<WorldData> World;
    }

    public enum RoomPrivacy { Public, Private }

    public class RoomCreationOptions
    {
        public string Name { get; set; }
        public int PlayerLimit { get; set; }
        public bool ConnectToCreated { get; set; }
        public RoomPrivacy Privacy { get; set; }
    }

    public class Rooms
    {
        public const string DefaultName = "Room";
        public const int MaxPlayers = 10;
        private readonly ClientConnection client;

        public Rooms(ClientConnection client) => this.client = client;

        public SimulatorConfig Simulator => client.Simulator;
        public RoomsResponse? Response { get; private set; }

        public Task Fetch(CredentialsAsset credentialsAsset = null, string region = null, string tag = null, CancellationToken token = default) =>
            CloudService.Request(() => Response = new RoomsResponse
            {
                Room = CloudService.rooms.Where(r => CloudService.InRegion(r.Region, region)).Select(r => r with { }).ToList(),
            }, token);

        /// <summary>Creates a room in the endpoint's region, or in "default", and joins it when asked to.</summary>
        public async Task<RoomData> Create(RoomCreationOptions options, EndpointData endpoint, CancellationToken token)
        {
            CloudService.CheckUp();
            token.ThrowIfCancellationRequested();
            var room = new RoomData
            {
                Name = string.IsNullOrEmpty(options.Name) ? DefaultName : options.Name,
                PlayerLimit = options.PlayerLimit,
                Region = endpoint?.region?.ToLower() ?? "default",
            };
            room.QualifiedName = $"{room.Region}/{CloudService.rooms.Count + 1}";
            CloudService.rooms.Add(room);
            if (options.ConnectToCreated) await Join(room.QualifiedName, null, token);
            return room with { };
        }

        public async Task Join(string qualifiedName, string mapName = null, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            var room = CloudService.rooms.FirstOrDefault(r => r.QualifiedName == qualifiedName)
                ?? throw new ConnectionException(ConnectionExceptionCode.InternalError, CloseReason.RoomNotFound.ToString());
            await client.Connect(EndpointData.AsRegion(room.Region));
            room.ConnectedPlayers++;
        }
    }

    public static class WorldsManager
    {
        public static async Task<WorldsResponse?> Fetch(CredentialsAsset credentialsAsset, string region, string tag, long timeout, CancellationToken token) =>
            new WorldsResponse { World = CloudService.worlds.Where(w => CloudService.InRegion(w.Region, region)).Select(w => w with { }).ToList() };
    }

    /// <summary>A simulator that the service runs for a credentials asset.</summary>
    public class SimulatorInfo
    {
        public string AssetPath { get; set; }
        public EndpointData Endpoint { get; set; }
        public int Slot { get; set; }
        public bool Reserved { get; internal set; }
        public ClientConnection Simulator { get; } = new ClientConnection(null);
    }

    public class SimulatorHandle
    {
        public SimulatorInfo Result { get; internal set; }
        public bool IsSuccessful => Result != null;
    }

    public static class Simulators
    {
        public static SimulatorHandle Find(string assetPath) =>
            new SimulatorHandle { Result = CloudService.simulators.FirstOrDefault(s => s.AssetPath == assetPath) };

        public static SimulatorInfo ReserveSimulator(EndpointData endpoint)
        {
            var simulator = CloudService.simulators.First(s => s.Endpoint == endpoint);
            simulator.Reserved = true;
            return simulator;
        }
    }
}

namespace Coherence.Toolkit
{
    public record struct LoginResult(bool success);

    public class Regions
    {
        /// <summary>The service's regions; null while it is down.</summary>
        public async Task<string[]> FetchAll(string cloudApp, long timeout, long pollTimeout, CancellationToken token) =>
            CloudService.isUp ? CloudService.regions.ToArray() : null;
    }

    public class CoherenceMonoBridge : MonoBehaviour
    {
        public ClientConnection clientConnection;
        public UnityEvent<ClientID> onConnected = new UnityEvent<ClientID>();
        public UnityEvent<ConnectionException> onConnectionError = new UnityEvent<ConnectionException>();
        public UnityEvent<ConnectionCloseReason> onDisconnected = new UnityEvent<ConnectionCloseReason>();
        public int simulatorHandle = -1;
        public bool isBridgeless;
        public readonly Regions regions = new Regions();

        private void Awake() => clientConnection = new ClientConnection(this);

        public Task Connect(EndpointData endpoint) => clientConnection.Connect(endpoint);

        /// <summary>Logs in to the service, which logs the player in at its first region.</summary>
        public async Task<LoginResult> Login()
        {
            if (!CloudService.isUp) return new LoginResult(false);
            clientConnection.LoggedEndpoint = EndpointData.AsRegion(CloudService.regions.FirstOrDefault());
            return new LoginResult(true);
        }
    }

    public class CoherenceSceneLoader : MonoBehaviour
    {
        public UnityEvent<CoherenceMonoBridge> onLoaded = new UnityEvent<CoherenceMonoBridge>();
        public UnityEvent<CoherenceMonoBridge> onBeforeUnload = new UnityEvent<CoherenceMonoBridge>();

        public LoadedScene Loaded { get; private set; }

        public void Load(CoherenceMonoBridge bridge)
        {
            Loaded = new LoadedScene { monoBridge = bridge };
            onLoaded.Invoke(bridge);
        }

        /// <summary>Unloads the scene and loads it again, with a new bridge of the same settings.</summary>
        public void Reload()
        {
            var old = Loaded.monoBridge;
            onBeforeUnload.Invoke(old);
            var bridge = new GameObject(old.name).AddComponent<CoherenceMonoBridge>();
            bridge.isBridgeless = old.isBridgeless;
            bridge.clientConnection.Simulator = old.clientConnection.Simulator;
            bridge.clientConnection.SimulatorGenerator = old.clientConnection.SimulatorGenerator;
            Destroy(old.gameObject);
            Load(bridge);
        }

        public class LoadedScene
        {
            public CoherenceMonoBridge monoBridge;
        }
    }
}
