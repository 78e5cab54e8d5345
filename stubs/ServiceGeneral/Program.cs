// Stand-in for the web service the app calls at URLBase/API/ServiceGeneral.svc/<Method>: state in
// memory, loaded at start from datos.json; one line printed per request.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var datos = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "datos.json")));
var usuarios = datos["Usuarios"].AsArray();
var guias = datos["Guias"].AsArray();
var bloqueo = new object();

var app = WebApplication.Create(args);
app.MapPost("/API/ServiceGeneral.svc/{metodo}", async (string metodo, HttpRequest request) =>
{
    // The app sends text/json, so the body is read whatever its content type.
    var peticion = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()).AsObject();
    lock (bloqueo)
    {
        var respuesta = Atiende(metodo, peticion);
        Console.WriteLine(metodo + " " + string.Join(" ", peticion.Where(p => p.Key != "Password").Select(p => p.Key + "=" + Resume(p.Value))) + " -> " + respuesta["status"]);
        return Results.Text(respuesta.ToJsonString(), "application/json");
    }
});
app.Run();

JsonObject Atiende(string metodo, JsonObject p)
{
    var usuario = usuarios.FirstOrDefault(u => (string)u["IDUsuario"] == (string)(p["IDUsuario"] ?? p["IDUsuarioMobile"]))?.AsObject();
    var guia = Busca((string)p["Guia"]);
    var r = new JsonObject { ["status"] = 1, ["respuesta"] = "" };
    switch (metodo)
    {
        case "Login":
            if (usuario == null || (string)usuario["Password"] != (string)p["Password"])
                return Rechazo("Usuario o contraseña incorrectos.");
            return Copia(r, usuario, "Nombre", "Email", "IDPerfil", "IDCuenta", "Activo");
        case "ObtieneGuia":
            if (guia == null)
                return Rechazo("La guía " + p["Guia"] + " no existe.");
            if (guia["IDUsuario"] != null && (string)guia["IDUsuario"] != (string)p["IDUsuario"])
                return Rechazo("La guía " + p["Guia"] + " está asignada a otro usuario.");
            return Copia(r, guia, "FechaRegistro", "Piezas", "Domicilio", "Nombre", "EDD", "Latitud", "Longitud", "IDRegistro");
        case "ApartaGuia":
            if (guia == null)
                return Rechazo("La guía no existe.");
            guia["IDUsuario"] = p["IDUsuarioMobile"]?.DeepClone();
            Copia(guia, p, "Ubicacion");
            return r;
        case "AcutalizaStatus":
            if (guia == null)
                return Rechazo("La guía no existe.");
            Copia(guia, p, "Status");
            return r;
        case "AcutalizaGuia":
            if (guia == null)
                return Rechazo("La guía no existe.");
            Copia(guia, p, "Status", "RecibidoPor", "Firma", "Ubicacion");
            return r;
        case "EnviaEvidencias":
            if (guia == null)
                return Rechazo("La guía no existe.");
            guia["Evidencias"] = ((int?)guia["Evidencias"] ?? 0) + 1;
            return r;
        case "RegistraUbicacion":
            if (usuario == null)
                return Rechazo("El usuario no existe.");
            Copia(usuario, p, "Latitud", "Longitud");
            return r;
        case "CierraRuta":
            if (usuario == null)
                return Rechazo("El usuario no existe.");
            foreach (var g in p["Guias"]?.AsArray() ?? new JsonArray())
            {
                var cerrada = Busca((string)g["Guia"]);
                if (cerrada == null)
                    continue;
                Copia(cerrada, g.AsObject(), "Status", "RecibidoPor", "FechaAlta", "FechaEntregado");
                cerrada["Evidencias"] = ((int?)cerrada["Evidencias"] ?? 0) + (g["Evidencias"]?.AsArray().Count ?? 0);
                cerrada["RutaCerrada"] = true;
            }
            return r;
        default:
            return Rechazo("Método desconocido: " + metodo);
    }
}

JsonObject Busca(string numero) => guias.FirstOrDefault(g => (string)g["Guia"] == numero)?.AsObject();

JsonObject Rechazo(string mensaje) => new JsonObject { ["status"] = 0, ["respuesta"] = mensaje };

JsonObject Copia(JsonObject destino, JsonObject origen, params string[] claves)
{
    foreach (var clave in claves)
        destino[clave] = origen[clave]?.DeepClone();
    return destino;
}

// Long values (photos, signatures) print as their length; lists as their count.
string Resume(JsonNode valor) => valor is JsonArray lista ? "[" + lista.Count + "]" : valor?.ToJsonString().Length > 60 ? "(" + valor.ToJsonString().Length + " bytes)" : valor?.ToString();
