using System;
using System.IO;
using System.Threading.Tasks;
using Lumia.JpegApplicationDataParserLibrary;
using Lumia.JpegEditDetectionLibrary;
using Nokia.MetadataProvider;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Sources.Nca;

// dotnet run --project example -- jpeg IN.jpg OUT.jpg
if (args.Length == 3 && args[0] == "jpeg")
{
    byte[] input = File.ReadAllBytes(args[1]);
    Console.Write(new JpegApplicationDataParser(input));
    Console.WriteLine($"{args[1]}: {JpegEditDetection.Detect(args[1])}");

    File.WriteAllBytes(args[2], JpegEditDetection.AddEditDetectionCode(input));
    Console.WriteLine($"{args[2]}: {JpegEditDetection.Detect(args[2])}");
    return 0;
}

// dotnet run --project example -- list SOURCE [FOLDER]
// SOURCE: Local (FOLDER: the pictures library), NcaCompanion (the phone that the companion service finds), SkyDrive,
// Flickr, Picasa or Facebook; the online sources' app credentials come from METADATAPROVIDER_API_KEY,
// METADATAPROVIDER_APP_ID and METADATAPROVIDER_APP_SECRET.
if ((args.Length == 2 || args.Length == 3) && args[0] == "list" && Enum.TryParse(args[1], true, out SourceType type))
{
    if (args.Length == 3)
    {
        Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", Path.GetFullPath(args[2]));
    }
    IMetadataSource source = MetadataSourceFactory.GetSource(type, new SourceCredentials
    {
        ApiKey = Environment.GetEnvironmentVariable("METADATAPROVIDER_API_KEY"),
        AppId = Environment.GetEnvironmentVariable("METADATAPROVIDER_APP_ID"),
        AppSecret = Environment.GetEnvironmentVariable("METADATAPROVIDER_APP_SECRET"),
    });
    var phoneFound = new TaskCompletionSource<IMetadataSource>();
    if (source is INcaNotification companion)
    {
        companion.OnNcaDeviceStatusChangeEvent += (s, e) => phoneFound.TrySetResult((IMetadataSource)s);
    }
    bool signedIn = await source.LoginAsync();
    if (signedIn && source is INcaNotification)
    {
        // the companion service announces the phone it finds: the phone is the source to list
        source = await phoneFound.Task.WaitAsync(TimeSpan.FromSeconds(30));
        signedIn = await source.LoginAsync();
    }
    if (!signedIn)
    {
        Console.Error.WriteLine($"{type}: sign-in failed");
        return 1;
    }

    Album root = await source.GetRootAlbum();
    Console.WriteLine($"{type} ({source.CurrentAccountName}): {root.Title}");
    foreach (Media media in await root.GetChildren(false, false))
    {
        Console.WriteLine(media is Item item
            ? $"  {(item is Video ? "video" : "photo")}  {item.Title}  {item.Width}x{item.Height}  {item.FileSize} bytes  {item.LastModified:s}  {item.Path}"
            : $"  album  {media.Title}  ({media.Count})  {media.LastModified:s}");
    }
    return 0;
}

Console.Error.WriteLine("usage: jpeg IN.jpg OUT.jpg | list SOURCE [FOLDER]");
return 1;
