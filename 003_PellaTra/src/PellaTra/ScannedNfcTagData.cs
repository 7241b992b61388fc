/*
 * Reads an NFC scan intent: it keeps the Tag and looks through every NDEF message for the first
 * MIME record whose type equals SharedLogic.NfcMimeType. That record's payload is split at its
 * first '|' into a site GUID and an optional site name. If there is no such record, or the GUID
 * does not parse, the site properties keep their defaults.
 */
using System;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Nfc;
using PellaTra.Logic;

namespace PellaTra
{
    // A scanned tag: its site is written on it as a SharedLogic.NfcMimeType record "siteUniqueId|siteName"
    public class ScannedNfcTagData
    {
        public Tag NfcTag { get; private set; }
        public Guid SiteUniqueId { get; private set; }
        public string SiteName { get; private set; }

        public ScannedNfcTagData(Intent intent)
        {
            NfcTag = intent.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag;

            // A missing NDEF extra is treated as an empty array, so a tag without messages just
            // yields no record.
            var record = (intent.GetParcelableArrayExtra(NfcAdapter.ExtraNdefMessages) ?? new Android.OS.IParcelable[0])
                .OfType<NdefMessage>()
                .SelectMany(m => m.GetRecords())
                .FirstOrDefault(r => r.Tnf == NdefRecord.TnfMimeMedia && Encoding.ASCII.GetString(r.GetTypeInfo()) == SharedLogic.NfcMimeType);

            if (record == null)
            {
                return;
            }

            // The split limit of 2 keeps any later bars in the name, so "id|A|B" gives the name
            // "A|B". Without a bar, SiteName is null.
            var parts = Encoding.UTF8.GetString(record.GetPayload()).Split(new[] { '|' }, 2);
            if (Guid.TryParse(parts[0].Trim(), out Guid siteUniqueId))
            {
                SiteUniqueId = siteUniqueId;
                SiteName = parts.Length > 1 ? parts[1] : null;
            }
        }

        public static string GetTagId(Tag tag)
        {
            var id = tag?.GetId();
            // Gives the ID bytes as uppercase hex with no separators, so bytes 04 A1 become
            // "04A1". A null tag or ID gives an empty string.
            return id == null ? string.Empty : BitConverter.ToString(id).Replace("-", string.Empty);
        }
    }
}
