// STAND-IN: substitui o site do portal, escrito a partir do que HttpRequisicao e SincronismoSite pedem:
// entrega os comandos pendentes de um arquivo XML e grava nele as respostas que o plugin devolve.
using System;
using System.IO;
using System.Data;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace stubs
{
    class PortalSite
    {
        // na ordem das colunas que HttpRequisicao lê por índice
        static readonly string[] colunas = { "ID_Comando", "Versao", "Hora", "ID_Es", "Op", "Comando", "Resposta", "Hora_Exec", "Status" };

        HttpListener http;
        string senhaPlugin;
        string arquivo;

        public PortalSite(int porta, string senhaPlugin, string arquivoComandos)
        {
            this.senhaPlugin = senhaPlugin;
            arquivo = arquivoComandos;
            http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + porta + "/");
            http.Start();
            new Thread(Atende) { IsBackground = true }.Start();
        }

        public void Para()
        {
            http.Close();
        }

        void Atende()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext c = http.GetContext();
                    byte[] corpo = new byte[0];
                    string pagina = c.Request.HttpMethod + " " + c.Request.Url.AbsolutePath;
                    if (pagina == "GET /comandos")
                        corpo = c.Request.QueryString["senha"] == senhaPlugin
                            ? Pendentes()
                            : Encoding.ASCII.GetBytes("Senha Incorreta\r\n"); // 17 bytes: senha do plugin inválida
                    else if (pagina == "POST /receiver")
                        GravaResposta(new StreamReader(c.Request.InputStream, Encoding.GetEncoding(1252)).ReadToEnd());
                    else
                        c.Response.StatusCode = 404;
                    c.Response.ContentLength64 = corpo.Length;
                    c.Response.OutputStream.Write(corpo, 0, corpo.Length);
                    c.Response.Close();
                }
            }
            catch (HttpListenerException)
            {
                // parado
            }
            catch (ObjectDisposedException)
            {
            }
        }

        // comandos com Versao 0 e Status 0, como um DataSet de linhas Comando; o esquema junto mantém
        // Comando (com o nome da própria tabela) como coluna; sem comandos vai o DataSet vazio
        byte[] Pendentes()
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(arquivo);
            DataSet ds = new DataSet();
            DataTable tabela = ds.Tables.Add("Comando");
            foreach (string coluna in colunas)
                tabela.Columns.Add(coluna);
            foreach (XmlElement cmd in doc.SelectNodes("//Comando[Versao='0' and Status='0']"))
                tabela.Rows.Add(Array.ConvertAll(colunas, coluna => Campo(cmd, coluna)));
            MemoryStream saida = new MemoryStream();
            ds.WriteXml(saida, tabela.Rows.Count > 0 ? XmlWriteMode.WriteSchema : XmlWriteMode.IgnoreSchema);
            return saida.ToArray();
        }

        // campos ID_Comando, Resposta, Hora_Exec e Status do formulário enviado por POST
        void GravaResposta(string formulario)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(arquivo);
            string[] campos = formulario.Split('&');
            XmlElement cmd = null;
            foreach (string campo in campos)
                if (campo.StartsWith("ID_Comando="))
                    foreach (XmlElement c in doc.SelectNodes("//Comando[ID_Comando]"))
                        if (Campo(c, "ID_Comando") == WebUtility.UrlDecode(campo.Substring(11)))
                            cmd = c;
            if (cmd == null)
                return;
            foreach (string campo in campos)
            {
                string[] par = campo.Split(new char[] { '=' }, 2);
                if (par.Length == 2 && par[0] != "ID_Comando")
                {
                    XmlElement e = cmd[par[0]] ?? (XmlElement)cmd.AppendChild(doc.CreateElement(par[0]));
                    e.InnerText = WebUtility.UrlDecode(par[1]);
                }
            }
            doc.Save(arquivo);
        }

        static string Campo(XmlElement cmd, string nome)
        {
            XmlElement e = cmd[nome];
            return e == null ? "" : e.InnerText;
        }
    }
}
