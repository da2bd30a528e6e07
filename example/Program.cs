using System;
using System.IO;
using Lumia.JpegApplicationDataParserLibrary;
using Lumia.JpegEditDetectionLibrary;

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

Console.Error.WriteLine("usage: jpeg IN.jpg OUT.jpg");
return 1;
