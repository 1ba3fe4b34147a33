/*
 * Holds one field of a module as plain public fields: its table and column type, length and date
 * format, font, alignment, page position and size, six generic properties and the text to write.
 */
using System.ComponentModel.Design.Serialization;

namespace NextHostSrv
{
    public class CampoModulo
    {
        public string codguid;        //campo dell'amministrazione gestione campi
        public string guidmod;
        public string nome;
        public string tabella;
        public int tipocampo;         // 0-varchar 1-money 2-int 3-integer 4-datetime 5-numeric
        public int numcar;
        public string formatodata;
        public string descrizione;
        public string tipofont;
        public int dimfont;
        public string stilefont;
        public string spessorefont;
        public string allineamento;
        /// <summary>
        /// Position, size and spacing are plain integers; no unit or range is checked here.
        /// </summary>
        public int posizionex;
        public int posizioney;
        public int larghezza;
        public int altezza;
        public int spaziatura;
        public int prop1;
        public int prop2;
        public string prop3;
        public string prop4;
        public int prop5;
        public int prop6;
        public string testo;         // valore che si scrive
    }
}
