// Remet le message à la messagerie de Windows (Simple MAPI, mapi32.dll) : le programme de
// courrier par défaut de l'utilisateur l'ouvre, pièce jointe comprise, pour relecture et envoi.
using System.IO;
using System.Runtime.InteropServices;

namespace SalesGUARD.Services;

/// <summary>Envoi d'un e-mail avec pièce jointe par Simple MAPI (MAPISendMail).</summary>
public static class MapiMailer
{
    private const int MAPI_LOGON_UI = 0x1;
    private const int MAPI_DIALOG = 0x8;
    private const int MAPI_TO = 1;
    private const int SUCCESS_SUCCESS = 0;
    private const int MAPI_USER_ABORT = 1;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    private class MapiMessage
    {
        public int Reserved;
        public string? Subject;
        public string? NoteText;
        public string? MessageType;
        public string? DateReceived;
        public string? ConversationID;
        public int Flags;
        public IntPtr Originator;
        public int RecipCount;
        public IntPtr Recips;
        public int FileCount;
        public IntPtr Files;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    private class MapiRecipDesc
    {
        public int Reserved;
        public int RecipClass;
        public string? Name;
        public string? Address;
        public int EIDSize;
        public IntPtr EntryID;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    private class MapiFileDesc
    {
        public int Reserved;
        public int Flags;
        public int Position = -1;   // pas d'emplacement imposé dans le corps
        public string? PathName;
        public string? FileName;
        public IntPtr FileType;
    }

    [DllImport("mapi32.dll", CharSet = CharSet.Ansi)]
    private static extern int MAPISendMail(IntPtr session, IntPtr uiParam, MapiMessage message, int flags, int reserved);

    /// <summary>
    /// Ouvre le message (un destinataire, objet, corps, une pièce jointe) dans la messagerie.
    /// Vrai si MAPI répond succès ou si l'utilisateur a annulé ; faux pour toute autre réponse ou
    /// quand mapi32.dll ou son point d'entrée manque : l'appelant passe alors au lien mailto.
    /// </summary>
    public static bool Send(string email, string name, string subject, string body, string attachmentPath)
    {
        var recip = new MapiRecipDesc { RecipClass = MAPI_TO, Name = name, Address = "SMTP:" + email };
        var file = new MapiFileDesc { PathName = attachmentPath, FileName = Path.GetFileName(attachmentPath) };
        IntPtr pRecip = Marshal.AllocHGlobal(Marshal.SizeOf<MapiRecipDesc>());
        IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf<MapiFileDesc>());
        Marshal.StructureToPtr(recip, pRecip, false);
        Marshal.StructureToPtr(file, pFile, false);
        try
        {
            var msg = new MapiMessage
            {
                Subject = subject, NoteText = body,
                RecipCount = 1, Recips = pRecip, FileCount = 1, Files = pFile
            };
            int rc = MAPISendMail(IntPtr.Zero, IntPtr.Zero, msg, MAPI_LOGON_UI | MAPI_DIALOG, 0);
            return rc == SUCCESS_SUCCESS || rc == MAPI_USER_ABORT;
        }
        catch (DllNotFoundException) { return false; }
        catch (EntryPointNotFoundException) { return false; }
        finally
        {
            Marshal.DestroyStructure<MapiRecipDesc>(pRecip);
            Marshal.DestroyStructure<MapiFileDesc>(pFile);
            Marshal.FreeHGlobal(pRecip);
            Marshal.FreeHGlobal(pFile);
        }
    }
}
