/*
 * Describes one server built from an API response. FromServerResponse fills the plain properties
 * once. Name, GroupName, Address and Tags are recomputed from those properties on every read.
 * IsFavourite reads and writes the shared FavouriteServers setting, keyed by ShortName.
 */
using System.Collections.Generic;
using System.Linq;
using Torsalor.Models;
using Torsalor.Utilities;
using Torsalor.Windows.Properties;

namespace Torsalor.Windows.Models
{
  public sealed class ServerModel
  {
    private static Settings Settings
    {
      get { return Settings.Default; }
    }

    public bool Group { get; set; }

    /// <summary>
    /// Grouped entries show GroupedName, and other entries show FullName and City. For example,
    /// FullName "Land 2" with City "Town" gives "Land 2, Town".
    /// </summary>
    public string Name
    {
      get { return Group ? GroupedName : FullName + ", " + City; }
    }

    public string GroupedName { get; set; }

    public string CountryCode { get; set; }

    public string FullName { get; set; }

    public string ShortName { get; set; }

    public string City { get; set; }

    public Point Location { get; set; }

    public decimal Distance { get; set; }

    public bool IsP2P { get; set; }

    public bool IsB2B { get; set; }

    public bool IsStreaming { get; set; }

    public bool IsAlarms { get; set; }

    public int Load { get; set; }

    /// <summary>
    /// Favourites are keyed by ShortName, so servers that share a ShortName also share this flag.
    /// </summary>
    public bool IsFavourite
    {
      get { return Settings.FavouriteServers.Contains(ShortName); }
      set
      {
        bool isFavourite = IsFavourite;
        // The settings are changed and saved only when the value actually flips.
        if (value != isFavourite)
        {
          if (isFavourite)
          {
            Settings.FavouriteServers.Remove(ShortName);
          }
          else
          {
            Settings.FavouriteServers.Add(ShortName);
          }

          Settings.Save();
        }
      }
    }

    public string IP { get; set; }

    public string Address
    {
      get { return ShortName + ".peldeto.com"; }
    }

    public string GroupName
    {
      get
      {
        // Builds the name from GroupedName plus suffixes chosen through Switch from IsP2P and
        // IsStreaming.
        return GroupedName + IsP2P.Switch("-p2p") + IsStreaming.Switch("-stream");
      }
    }

    public IEnumerable<string> Tags
    {
      get
      {
        // Builds a new list on each read, in the fixed order Alarm, Streaming, P2P, Pro.
        List<string> tags = new List<string>();

        if (IsAlarms) tags.Add("Alarm");
        if (IsStreaming) tags.Add("Streaming");
        if (IsP2P) tags.Add("P2P");
        if (IsB2B) tags.Add("Pro");

        return tags;
      }
    }

    public static ServerModel FromServerResponse(ServerResponse response)
    {
      string[] countries = response.country_name.Split(' ');
      // Drops the space-separated tokens that parse as integers; for example, "Land Name 3"
      // becomes "Land Name".
      string groupedName = string.Join(" ", countries.Where(c => !c.TryParseInt().HasValue));

      // The coordinates array holds longitude at index 0 and latitude at index 1.
      Point point = new Point
      {
        Type = response.location.type,
        Lat = response.location.coordinates[1],
        Lng = response.location.coordinates[0]
      };

      // Integer flags become true only for exactly 1, and a null is_alarms gives false.
      var model = new ServerModel
      {
        GroupedName = groupedName,
        CountryCode = response.country_code,
        FullName = response.country_name,
        ShortName = response.short_name,
        City = response.city,
        Location = point,
        Distance = response.distance,
        IsP2P = response.is_p2p == 1,
        IsB2B = response.is_b2b == 1,
        IsStreaming = response.is_streaming == 1,
        IsAlarms = response.is_alarms.HasValue && response.is_alarms == 1,
        Load = response.load_percentage,
        IP = response.ip
      };

      return model;
    }

    public override bool Equals(object obj)
    {
      bool result = false;
      var model = obj as ServerModel;

      if (model != null)
        result = Equals(model);

      return result;
    }

    public bool Equals(ServerModel other)
    {
      if (other == null)
        return false;

      // Equality compares Name, IsP2P and IsStreaming, and Name itself depends on Group.
      return Name == other.Name && IsP2P == other.IsP2P && IsStreaming == other.IsStreaming;
    }

    public override int GetHashCode()
    {
      // Hashes only Name, which equal objects share; changing Group or any part of the name
      // changes the hash.
      return -419837636 + EqualityComparer<string>.Default.GetHashCode(Name);
    }

    public override string ToString()
    {
      return FullName;
    }
  }
}
