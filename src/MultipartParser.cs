using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace NextHostSrv
{
    /// <summary>
    /// Legge un corpo multipart/form-data: una MyContent per parte, con il nome del campo e i suoi
    /// byte. Il separatore delle parti è la prima riga del corpo; il nome può essere tra virgolette
    /// o no.
    /// </summary>
    public class MultipartParser
    {
        private static readonly byte[] ACAPO = Encoding.ASCII.GetBytes("\r\n");
        private static readonly byte[] FINEINTESTAZIONI = Encoding.ASCII.GetBytes("\r\n\r\n");

        public List<MyContent> MyContents { get; private set; }

        public MultipartParser(Stream stream)
        {
            MyContents = new List<MyContent>();
            MemoryStream ms = new MemoryStream();
            stream.CopyTo(ms);
            byte[] dati = ms.ToArray();

            int fineRiga = Cerca(dati, ACAPO, 0);
            if (fineRiga < 0)
                return;
            byte[] separatore = Encoding.ASCII.GetBytes("\r\n" + Encoding.ASCII.GetString(dati, 0, fineRiga));

            // Ogni parte: intestazioni, riga vuota, dati fino al separatore successivo
            int inizio = fineRiga + ACAPO.Length;
            int fine;
            while ((fine = Cerca(dati, separatore, inizio)) >= 0)
            {
                int corpo = Cerca(dati, FINEINTESTAZIONI, inizio);
                if (corpo >= 0 && corpo < fine)
                {
                    string intestazioni = Encoding.UTF8.GetString(dati, inizio, corpo - inizio);
                    byte[] parte = new byte[fine - corpo - FINEINTESTAZIONI.Length];
                    Array.Copy(dati, corpo + FINEINTESTAZIONI.Length, parte, 0, parte.Length);
                    MyContents.Add(new MyContent
                    {
                        PropertyName = Regex.Match(intestazioni, "\\bname=\"?([^\";\r\n]*)").Groups[1].Value,
                        Data = parte,
                        StringData = Encoding.UTF8.GetString(parte)
                    });
                }
                inizio = fine + separatore.Length + ACAPO.Length;
            }
        }

        private static int Cerca(byte[] dati, byte[] cercato, int da)
        {
            for (int i = da; i <= dati.Length - cercato.Length; i++)
            {
                int j = 0;
                while (j < cercato.Length && dati[i + j] == cercato[j])
                    j++;
                if (j == cercato.Length)
                    return i;
            }
            return -1;
        }
    }
}
