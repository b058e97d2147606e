// Stand-in for the outside JSON library that GameStateStorage calls (옂 writes, 엋 reads); both hand on to
// Newtonsoft.Json.
using System.IO;
using Newtonsoft.Json;

public static class 옂
{
    public static string 열(object value) { return JsonConvert.SerializeObject(value); }
}

public class 엋
{
    private readonly string json;

    public 엋(string json) { this.json = json; }

    public 엋(Stream stream) { json = new StreamReader(stream).ReadToEnd(); }

    public T Deserialize<T>() { return JsonConvert.DeserializeObject<T>(json); }
}
