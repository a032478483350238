/*
 * Three static calls to the same remote service, sharing only the URL and credentials in
 * Program.config. Each builds a fresh RestSharp client, POSTs a JSON body with login and senha
 * headers, and turns the reply into a DTO. A reply counts only when the status is 200 and the body
 * is non-empty; anything else yields null. No call depends on another having run first.
 */
using Newtonsoft.Json;
using RestSharp;
using SincronizadorImendes.DTO;
using System;
using System.Net;


namespace SincronizadorImendes.DAL
{
    public class IMENDES_DAL
    {
        /// <summary>
        /// Only this call writes to Log: the serialized request before sending, and the raw reply
        /// only on success.
        /// </summary>
        public static IMPOSTOS_DTO_RET regras_fiscais(IMPOSTOS_DTO_ENV envio)
        {
            var options = new RestClientOptions(Program.config.url);
            var client = new RestClient(options);
            var request = new RestRequest("/RegrasFiscais", Method.Post);
            request.AddHeader("login", Program.config.usuario);
            request.AddHeader("senha", Program.config.senha);
            request.AddHeader("Content-Type", "application/json");
            Log.GravarEnvio(JsonConvert.SerializeObject(envio));
            request.AddBody(envio, ContentType.Json);
            RestResponse response = client.Execute(request);
            // A non-200 status or an empty body both give null, so callers must check for null
            // before reading the result.
            if (!String.IsNullOrEmpty(response.Content) && response.StatusCode == HttpStatusCode.OK)
            {
                Log.GravarRetorno(response.Content);
                return JsonConvert.DeserializeObject<IMPOSTOS_DTO_RET>(response.Content);
            }
            else
            {
                return null;
            }
        }

        public static RETORNO consulta_devolvidos(RDEVENV_DTO dados)
        {
            var options = new RestClientOptions(Program.config.url);
            var client = new RestClient(options);
            var request = new RestRequest("/EnviaRecebeDados", Method.Post);
            request.AddHeader("login", Program.config.usuario);
            request.AddHeader("senha", Program.config.senha);
            request.AddHeader("Content-Type", "application/json");
            string texto = JsonConvert.SerializeObject(dados);
            // The body here is text already serialized above, whereas regras_fiscais hands the
            // object itself to AddBody.
            request.AddJsonBody(texto, ContentType.Json);
            RestResponse response = client.Execute(request);
            if (!String.IsNullOrEmpty(response.Content) && response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<RETORNO>(response.Content);
            }
            else
            {
                return null;
            }
        }

        public static AltRetorno_DTO consulta_alterados(AltEnvio_DTO dados)
        {
            // Replace changes every "v2" in the configured URL to "v1", so a base ending in "/v2"
            // is sent as "/v1"; a URL without "v2" is used unchanged.
            var options = new RestClientOptions(Program.config.url.Replace("v2","v1"));
            var client = new RestClient(options);
            var request = new RestRequest("/EnviaRecebeDados", Method.Post);
            request.AddHeader("login", Program.config.usuario);
            request.AddHeader("senha", Program.config.senha);
            request.AddHeader("Content-Type", "application/json");
            string texto = JsonConvert.SerializeObject(dados);
            request.AddJsonBody(texto, ContentType.Json);
            // Neither the request nor the reply is logged here.
            RestResponse response = client.Execute(request);
            if (!String.IsNullOrEmpty(response.Content) && response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<AltRetorno_DTO>(response.Content);
            }
            else
            {
                return null;
            }
        }

    }
}
