// Uses the SDK once, end to end: signs in, finds the launch monitors, connects to the named one,
// shows and sets its settings, prints its shots for some seconds, and disconnects.
// Usage: Example ACCOUNT_ID ACCOUNT_KEY DEVICE_ID [SECONDS]
using EltaZa.LaunchMonitor;

// Fewer than three arguments end the run with exit code 2 before any sign-in. A failure after that
// gives 1, and a full run gives 0.
if (args.Length < 3)
{
    Console.Error.WriteLine("usage: Example ACCOUNT_ID ACCOUNT_KEY DEVICE_ID [SECONDS]");
    return 2;
}

try
{
    var provider = new SdkProvider();
    await provider.Initialize(args[0], args[1]);

    IDevice device = null;
    // Every device found is printed. The loop keeps the last one whose Id equals args[2] exactly,
    // using the ordinal, case-sensitive string ==, so no match leaves device null.
    foreach (var found in await provider.FindDevicesAsync())
    {
        Console.WriteLine($"found {found.Id}");
        device = found.Id == args[2] ? found : device;
    }

    if (device == null)
    {
        throw new Exception($"device {args[2]} not found");
    }

    var battery = new TaskCompletionSource();
    // The handlers are attached before Connect so that events raised while connecting are not
    // missed. TrySetResult lets later battery events pass without throwing, where SetResult would
    // throw on the second one.
    device.BatteryStateChanged += (sender, e) => battery.TrySetResult();
    // A measurement that is null prints as nothing in the interpolated string.
    device.ShotEvent += (sender, e) => Console.WriteLine(
        $"shot {e.Shot.Id} ({e.Type}): ball speed {e.Shot.BallSpeed}, launch angle {e.Shot.VerticalLaunchAngle}, carry {e.Shot.CarryDistance}");
    device.PointCloudAvailableEvent += async (sender, e) =>
    {
        // These handlers are async void, so each one catches its own errors. An exception leaving
        // one of them would have no caller to await it.
        try
        {
            Console.WriteLine($"point cloud of {e.ShotId}: {(await device.GetPointCloud(e.ShotId)).Points?.Count ?? 0} points");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"point cloud of {e.ShotId}: {ex.Message}");
        }
    };
    device.VideoAvailableEvent += async (sender, e) =>
    {
        try
        {
            var video = new MemoryStream();
            await (await device.GetShotVideo(e.ShotId)).CopyToAsync(video);
            Console.WriteLine($"video of {e.ShotId}: {video.Length} bytes");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"video of {e.ShotId}: {ex.Message}");
        }
    };

    await device.Connect();
    // Waits at most 2000 ms for the first battery event, then reads the device's state either way.
    await Task.WhenAny(battery.Task, Task.Delay(2000));
    var information = device.DeviceInformation;
    Console.WriteLine($"connected to {device.Id}, state {device.State}");
    Console.WriteLine($"model {information.ModelNumber}, serial {information.SerialNumber}, firmware {information.FirmwareVersion}");
    Console.WriteLine($"battery {device.BatteryState.Level}%, charging {device.BatteryState.IsCharging}, {device.BatteryState.Status}");

    await device.SetConfiguration(ConfigurationId.Club, Club.Iron7);
    await device.SetConfiguration(ConfigurationId.DistanceUnits, DistanceUnits.Meters);
    Console.WriteLine($"club {await device.GetConfiguration(ConfigurationId.Club)}, distance units {await device.GetConfiguration(ConfigurationId.DistanceUnits)}");

    // SECONDS defaults to 10, so "Example a k dev 30" waits 30 seconds. Text that is not a number
    // makes int.Parse throw into the catch below, giving exit code 1.
    var seconds = args.Length > 3 ? int.Parse(args[3]) : 10;
    Console.WriteLine($"waiting {seconds} seconds for shots");
    await Task.Delay(TimeSpan.FromSeconds(seconds));

    await device.Disconnect();
    Console.WriteLine($"disconnected, state {device.State}");
    return 0;
}
catch (Exception ex)
{
    Console.Error.WriteLine($"error: {ex.Message}");
    return 1;
}
