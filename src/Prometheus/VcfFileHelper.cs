/*
 * Serializes a VcfContact into vCard 3.0 text one property per line and stores it in the app
 * cache, returning the full file path.
 */
using System.IO;
using System.Text;
using Xamarin.Essentials;

namespace Prometheus
{
    public static class VcfFileHelper
    {
        /// <summary>
        /// Writes the contact as a vCard 3.0 file in the cache folder and returns its path. The
        /// file is named after the formatted name, so sharing the same contact again overwrites it.
        /// </summary>
        public static string CreateFile(VcfContact contact)
        {
            var vcf = new StringBuilder();
            vcf.AppendLine("BEGIN:VCARD");
            vcf.AppendLine("VERSION:3.0");
            // N lists the family name and then the given name; the trailing semicolons leave the
            // other name parts empty.
            vcf.AppendLine($"N:{contact.LastName};{contact.FirstName};;;");
            vcf.AppendLine($"FN:{contact.FormattedName}");
            if (!string.IsNullOrWhiteSpace(contact.Organization)) vcf.AppendLine($"ORG:{contact.Organization}");
            if (!string.IsNullOrWhiteSpace(contact.Title)) vcf.AppendLine($"TITLE:{contact.Title}");
            if (!string.IsNullOrWhiteSpace(contact.Photo)) vcf.AppendLine($"PHOTO;VALUE=URI:{contact.Photo}");
            // Phones without a number are skipped, while addresses are always written, even when
            // their description is empty.
            foreach (var phone in contact.Phones)
                if (!string.IsNullOrWhiteSpace(phone.Number)) vcf.AppendLine($"TEL;TYPE={phone.Type}:{phone.Number}");
            foreach (var address in contact.Addresses)
                vcf.AppendLine($"ADR;TYPE={address.Type}:;;{address.Description};;;;");
            if (!string.IsNullOrWhiteSpace(contact.Email)) vcf.AppendLine($"EMAIL;TYPE=INTERNET:{contact.Email}");
            vcf.AppendLine("END:VCARD");

            // A blank formatted name falls back to "contact", and characters not allowed in file
            // names become '_'; for example, "A/B" gives "A_B.vcf".
            var name = string.IsNullOrWhiteSpace(contact.FormattedName) ? "contact" : contact.FormattedName;
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            var path = Path.Combine(FileSystem.CacheDirectory, name + ".vcf");
            File.WriteAllText(path, vcf.ToString());
            return path;
        }
    }
}
