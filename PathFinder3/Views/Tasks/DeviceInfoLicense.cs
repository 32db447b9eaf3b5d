/*
 * Holds the license-related data for one device: a nonce, a serial, MAC addresses, a result flag,
 * messages, features, keys, extra name/value pairs and an error text. Each of these is exposed as
 * a property that raises NotifyPropertyChanged with its own name when it is set to a new value.
 * Every setter first compares the new value with the stored one and returns without notifying when
 * they are equal, so assigning the same value again is silent. The constructor sends all the
 * starting values through these setters, so no property starts out null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PathFinder3.Views.Tasks
{
    public class DeviceInfoLicense : PathFinder3.Models.ModelBase
    {
      private string nonce;
      private string serial;
      private List<string> macs;
      private bool result;
      private List<string> messages;
      private List<string> features;
      private List<string> keys;
      private Dictionary<string, string> extraData;
      private string errors;

      public string Nonce
      {
        get
        {
          return this.nonce;
        }
        set
        {
          // String == compares contents, so assigning an equal but separate string instance does
          // not notify.
          if (value == this.nonce)
            return;
          this.nonce = value;
          this.NotifyPropertyChanged(nameof (Nonce));
        }
      }

      public string Serial
      {
        get
        {
          return this.serial;
        }
        set
        {
          if (value == this.serial)
            return;
          this.serial = value;
          this.NotifyPropertyChanged(nameof (Serial));
        }
      }

      public List<string> Macs
      {
        get
        {
          return this.macs;
        }
        set
        {
          // For a list this == compares references, so adding to or removing from the current list
          // raises no notification; only assigning a different list instance does.
          if (value == this.macs)
            return;
          this.macs = value;
          this.NotifyPropertyChanged(nameof (Macs));
        }
      }

      public bool Result
      {
        get
        {
          return this.result;
        }
        set
        {
          if (value == this.result)
            return;
          this.result = value;
          this.NotifyPropertyChanged(nameof (Result));
        }
      }

      public List<string> Messages
      {
        get
        {
          return this.messages;
        }
        set
        {
          if (value == this.messages)
            return;
          this.messages = value;
          this.NotifyPropertyChanged(nameof (Messages));
        }
      }

      public List<string> Features
      {
        get
        {
          return this.features;
        }
        set
        {
          if (value == this.features)
            return;
          this.features = value;
          this.NotifyPropertyChanged(nameof (Features));
        }
      }

      public List<string> Keys
      {
        get
        {
          return this.keys;
        }
        set
        {
          if (value == this.keys)
            return;
          this.keys = value;
          this.NotifyPropertyChanged(nameof (Keys));
        }
      }

      public Dictionary<string, string> ExtraData
      {
        get
        {
          return this.extraData;
        }
        set
        {
          // As with the lists, only replacing the dictionary instance notifies; changing entries
          // inside it does not.
          if (value == this.extraData)
            return;
          this.extraData = value;
          this.NotifyPropertyChanged(nameof (ExtraData));
        }
      }

      public string Errors
      {
        get
        {
          return this.errors;
        }
        set
        {
          if (value == this.errors)
            return;
          this.errors = value;
          this.NotifyPropertyChanged(nameof (Errors));
        }
      }

      /// <summary>
      /// Each string field starts null, so setting it to string.Empty here counts as a change and
      /// raises a notification. Result already defaults to false, so its assignment below raises
      /// none.
      /// </summary>
      public DeviceInfoLicense()
      {
        this.Errors = string.Empty;
        this.Nonce = string.Empty;
        this.Serial = string.Empty;
        this.Macs = new List<string>();
        this.Result = false;
        this.Messages = new List<string>();
        this.Features = new List<string>();
        this.Keys = new List<string>();
        this.ExtraData = new Dictionary<string, string>();
      }
    }
}
