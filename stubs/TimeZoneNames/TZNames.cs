// Stand-in for the TimeZoneNames package (not served): time zone abbreviations read from the tzdata
// (TZif) files under /usr/share/zoneinfo or $TZDIR. Windows ids are converted to IANA ids first.
// tzdata abbreviations do not depend on language, so the language argument is not used. An unknown
// zone gives null Standard and Daylight.

using System.Buffers.Binary;

namespace TimeZoneNames;

public class TimeZoneValues
{
    public string? Standard { get; set; }
    public string? Daylight { get; set; }
}

public static class TZNames
{
    public static TimeZoneValues GetAbbreviationsForTimeZone(string timeZoneId, string language)
    {
        var values = new TimeZoneValues();
        if (string.IsNullOrWhiteSpace(timeZoneId))
            return values;
        var id = TimeZoneInfo.TryConvertWindowsIdToIanaId(timeZoneId, out var iana) ? iana : timeZoneId;
        if (Path.IsPathRooted(id) || id.Split('/', '\\').Any(p => p is "" or "." or ".."))
            return values;

        var dir = Environment.GetEnvironmentVariable("TZDIR");
        var file = Path.Combine(string.IsNullOrEmpty(dir) ? "/usr/share/zoneinfo" : dir, id);
        byte[] data;
        try { data = File.ReadAllBytes(file); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return values; }
        if (data.Length < 44 || data[0] != 'T' || data[1] != 'Z' || data[2] != 'i' || data[3] != 'f')
            return values;

        // v1 block (32-bit times), then for version 2+ a second header, the v2 block and the footer.
        var (end, std, dst) = ReadBlock(data, 0, 4);
        if (data[4] >= '2' && end + 44 <= data.Length)
        {
            (end, std, dst) = ReadBlock(data, end, 8);
            if (end < data.Length && data[end] == '\n')
            {
                var close = Array.IndexOf(data, (byte)'\n', end + 1);
                if (close > end + 1)
                {
                    var (fStd, fDst) = ParsePosixTz(System.Text.Encoding.ASCII.GetString(data, end + 1, close - end - 1));
                    if (fStd != null) { std = fStd; dst = fDst; }
                }
            }
        }
        values.Standard = std;
        values.Daylight = dst;
        return values;
    }

    // Reads one header + data block; returns where it ends and the abbreviations of the last
    // standard and last daylight local time types used by the transitions (or listed, if none).
    private static (int End, string? Std, string? Dst) ReadBlock(byte[] d, int pos, int timeSize)
    {
        int Count(int i) => (int)BinaryPrimitives.ReadUInt32BigEndian(d.AsSpan(pos + 20 + 4 * i));
        int isut = Count(0), isstd = Count(1), leap = Count(2), time = Count(3), type = Count(4), chars = Count(5);
        int idx = pos + 44 + time * timeSize;
        int types = idx + time, abbrs = types + type * 6;
        int end = abbrs + chars + leap * (timeSize + 4) + isstd + isut;
        if (end > d.Length) return (d.Length, null, null);

        string Abbr(int t)
        {
            int start = abbrs + d[types + t * 6 + 5], stop = start;
            while (stop < abbrs + chars && d[stop] != 0) stop++;
            return System.Text.Encoding.ASCII.GetString(d, start, stop - start);
        }
        string? std = null, dst = null;
        var order = time > 0 ? Enumerable.Range(0, time).Select(i => (int)d[idx + i]) : Enumerable.Range(0, type);
        foreach (var t in order.Where(t => t < type))
        {
            if (d[types + t * 6 + 4] == 0) std = Abbr(t); else dst = Abbr(t);
        }
        return (end, std, dst);
    }

    // "EST5EDT,M3.2.0,M11.1.0" -> ("EST", "EDT"); "<+03>-3" -> ("+03", null).
    private static (string? Std, string? Dst) ParsePosixTz(string tz)
    {
        int i = 0;
        string? Name()
        {
            if (i < tz.Length && tz[i] == '<')
            {
                var close = tz.IndexOf('>', i);
                if (close < 0) return null;
                var quoted = tz.Substring(i + 1, close - i - 1);
                i = close + 1;
                return quoted;
            }
            int start = i;
            while (i < tz.Length && char.IsLetter(tz[i])) i++;
            return i > start ? tz[start..i] : null;
        }
        var std = Name();
        if (std == null) return (null, null);
        while (i < tz.Length && (char.IsDigit(tz[i]) || tz[i] is '+' or '-' or ':')) i++;
        return (std, Name());
    }
}
