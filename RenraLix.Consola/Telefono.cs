// Stand-in for the phone head (the Android project that calls new App(dbPath)) and for what the
// platform renderers do: one main thread, alerts, appearing and disappearing, the screen in text,
// and touch and keys as typed commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RenraLix.Consola
{
    /// <summary>
    /// Every Post lands in one queue that a single background thread drains in order, so UI code,
    /// async continuations captured here and posted timer ticks all run on that thread, one after
    /// another.
    /// </summary>
    public class Telefono : SynchronizationContext, IDisposable
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> _cola = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly SemaphoreSlim _listo = new SemaphoreSlim(0);
        readonly Thread _hilo;
        readonly StringBuilder _eco = new StringBuilder();
        /// <summary>
        /// Pages that were sent Appearing and not yet Disappearing, in visit order; Pinta and
        /// FindByName read only these.
        /// </summary>
        readonly List<Page> _visibles = new List<Page>();
        /// <summary>
        /// The numbered items of the last painted screen, where typed number n picks index n - 1.
        /// It holds views, or (ListView, row index, cell) tuples for list rows.
        /// </summary>
        List<object> _elementos = new List<object>();
        /// <summary>
        /// Async void operations started and not yet completed; while this is above zero, the loop
        /// does not count the phone as idle.
        /// </summary>
        int _operaciones;
        /// <summary>
        /// An alert with an Accept button that is waiting for its answer; the next typed line
        /// answers it instead of running as a command.
        /// </summary>
        AlertArguments _pregunta;
        bool _pintar;
        bool _esperando;

        public static void Main(string[] args)
        {
            using (var telefono = Inicia(args))
                for (string linea; (linea = Console.ReadLine()) != null && linea.Trim() != "fin";)
                    telefono.Ejecuta(linea);
        }

        /// <summary>
        /// Reads --db and --servidor, sets up the platform and starts the app on the main thread;
        /// returns once the first screen is shown.
        /// </summary>
        public static Telefono Inicia(string[] args)
        {
            string db = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "RenraLix.db3");
            string servidor = null;
            // Only flags followed by a value are read, so a trailing --db is ignored, and a
            // repeated flag keeps its last value.
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--db") db = args[i + 1];
                if (args[i] == "--servidor") servidor = args[i + 1];
            }
            var telefono = new Telefono();
            // Setup runs on the main thread, so Device, the App and its first page are created
            // there, and the first screen is painted before Inicia returns.
            telefono.Espera(() =>
            {
                Device.PlatformServices = new Plataforma(telefono);
                Device.Info = new Pantalla();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, RecursosSistema>();
                MessagingCenter.Subscribe<Page, AlertArguments>(telefono, Page.AlertSignalName, (pagina, alerta) => telefono.Alerta(alerta));
                // When a server is given, the stored configuration is replaced by a single row
                // whose URLBase is that server, written before the App is built.
                if (servidor != null)
                {
                    App.RUTA_DB = db;
                    using (connDB conn = new connDB())
                    {
                        conn.DeleteConfiguraciones();
                        conn.InsertConfiguracion(new Configuracion_Class { IDUsuario = "SYS", URLBase = servidor });
                    }
                }
                new App(db);
            });
            return telefono;
        }

        Telefono()
        {
            _hilo = new Thread(Bucle) { IsBackground = true, Name = "principal" };
            _hilo.Start();
        }

        public bool EnHiloPrincipal => Thread.CurrentThread == _hilo;

        /// <summary>
        /// Runs one typed line on the main thread and returns what was printed until it was idle.
        /// </summary>
        public string Ejecuta(string linea) => Espera(() => Comando(linea.Trim()));

        /// <summary>
        /// Finds a named view in the visible pages, looked up on the main thread.
        /// </summary>
        public T FindByName<T>(string nombre) where T : class
        {
            T vista = null;
            using (var hecho = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    vista = _visibles.Select(p => p.FindByName<T>(nombre)).FirstOrDefault(v => v != null);
                    hecho.Set();
                }, null);
                // Waits at most ten seconds; if the main thread has not reached the lookup by
                // then, null is returned.
                hecho.Wait(TimeSpan.FromSeconds(10));
            }
            return vista;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            // Add throws InvalidOperationException once Dispose has completed the queue, and such
            // posts are dropped.
            try { _cola.Add((d, state)); }
            catch (InvalidOperationException) { }
        }

        // async void methods report here: while any runs, the phone is not idle.
        public override void OperationStarted() => Interlocked.Increment(ref _operaciones);
        public override void OperationCompleted() => Interlocked.Decrement(ref _operaciones);

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            _cola.CompleteAdding();
        }

        string Espera(Action accion)
        {
            // The echo is cleared and both flags are set inside the posted action, not here. This
            // keeps text from earlier work out of the result and makes the loop paint and release
            // once this action's effects settle.
            Post(_ =>
            {
                _eco.Clear();
                _esperando = _pintar = true;
                accion();
            }, null);
            // If sixty seconds pass without the phone going idle, the text gathered so far is
            // returned while the loop goes on.
            _listo.Wait(TimeSpan.FromSeconds(60));
            return _eco.ToString();
        }

        void Bucle()
        {
            SetSynchronizationContext(this);
            foreach (var (accion, estado) in _cola.GetConsumingEnumerable())
            {
                try
                {
                    accion(estado);
                    ActualizaPaginas();
                }
                catch (Exception ex)
                {
                    Escribe("Error: " + ex.Message);
                }
                // Idle means an empty queue and either no async operation left or an alert waiting
                // for a reply, since an operation awaiting an alert cannot finish before the user
                // answers. Example: a button that awaits a web call raises the count to 1. Only
                // when its posted continuation brings the count back to 0 is the screen painted
                // once and Espera released.
                if (_cola.Count > 0 || (_operaciones > 0 && _pregunta == null))
                    continue;
                if (_pintar)
                    Pinta();
                if (_esperando)
                {
                    _esperando = false;
                    _listo.Release();
                }
            }
        }

        void Escribe(string texto)
        {
            _eco.AppendLine(texto);
            Console.WriteLine(texto);
        }

        void Alerta(AlertArguments alerta)
        {
            Escribe("** " + alerta.Title + " " + alerta.Message);
            // An alert with no Accept button is answered false at once. Otherwise it waits in
            // _pregunta, and Comando resolves it true only for a line equal to the Accept text,
            // ignoring case.
            if (alerta.Accept == null)
                alerta.SetResult(false);
            else
            {
                _pregunta = alerta;
                Escribe("** ¿" + alerta.Accept + " / " + alerta.Cancel + "?");
            }
        }

        // The top modal page, else MainPage, followed through navigation and flyout pages.
        List<Page> Visibles()
        {
            var lista = new List<Page>();
            var principal = Application.Current?.MainPage;
            Agrega(principal?.Navigation.ModalStack.LastOrDefault() ?? principal, lista);
            return lista;
        }

        static void Agrega(Page pagina, List<Page> lista)
        {
            if (pagina == null)
                return;
            lista.Add(pagina);
            // The walk is depth first: a page, then a navigation page's current page, then a
            // flyout's menu before its detail. This order is also the order of painting.
            if (pagina is NavigationPage navegacion)
                Agrega(navegacion.CurrentPage, lista);
            if (pagina is FlyoutPage flyout)
            {
                Agrega(flyout.Flyout, lista);
                Agrega(flyout.Detail, lista);
            }
        }

        // What renderers do: pages that leave the screen disappear, pages that come appear, one at a
        // time, since an OnAppearing may change the pages again.
        void ActualizaPaginas()
        {
            while (true)
            {
                var ahora = Visibles();
                // Each pass handles one change and then computes the pages again, with all
                // departures handled before any arrival. Example: pushing B onto a navigation page
                // showing A gives [Nav, B] against [Nav, A]. Pass one sends A Disappearing, pass
                // two sends B Appearing, and pass three finds no change.
                var sale = _visibles.FirstOrDefault(p => !ahora.Contains(p));
                var entra = ahora.FirstOrDefault(p => !_visibles.Contains(p));
                if (sale == null && entra == null)
                    return;
                _pintar = true;
                if (sale != null)
                {
                    _visibles.Remove(sale);
                    sale.SendDisappearing();
                    continue;
                }
                foreach (var p in ahora)
                    p.IsPlatformEnabled = true;
                _visibles.Add(entra);
                entra.SendAppearing();
            }
        }

        void Comando(string linea)
        {
            if (_pregunta != null)
            {
                var pregunta = _pregunta;
                _pregunta = null;
                pregunta.SetResult(string.Equals(linea, pregunta.Accept, StringComparison.OrdinalIgnoreCase));
                return;
            }
            if (linea == "atras")
            {
                var principal = Application.Current.MainPage;
                var modal = principal.Navigation.ModalStack.LastOrDefault();
                // The top modal, or else MainPage, may handle the back key. If it does not and it
                // is a modal, it is popped without awaiting; an unhandled back on MainPage does
                // nothing.
                if (!(modal ?? principal).SendBackButtonPressed() && modal != null)
                    principal.Navigation.PopModalAsync();
                return;
            }
            var partes = linea.Split(new[] { ' ' }, 2);
            // Numbers outside 1 to the count of the last painted screen fall through here; a
            // non-empty line is echoed with ?? and an empty one is ignored.
            if (!int.TryParse(partes[0], out int n) || n < 1 || n > _elementos.Count)
            {
                if (linea != "")
                    Escribe("?? " + linea);
                return;
            }
            var texto = partes.Length > 1 ? partes[1] : null;
            // Anything after the first space is text. Buttons ignore it, while inputs, pickers and
            // signature pads act only when it is given, so a bare number on them does nothing.
            switch (_elementos[n - 1])
            {
                case Button boton:
                    boton.SendClicked();
                    break;
                case InputView entrada when texto != null:
                    entrada.Text = texto;
                    break;
                case Picker lista when texto != null:
                    // The text is the item index as listed on screen; text that is not a number
                    // throws, and the loop prints it as an error.
                    lista.SelectedIndex = int.Parse(texto);
                    break;
                case SignaturePadView firma when texto != null:
                    // Spaces split points and commas split coordinates, read in invariant culture:
                    // 3 10,10 50,40 90,10 adds one stroke of three points to item 3.
                    firma.Strokes.Add(texto.Split(' ').Select(p => p.Split(',')).Select(p => new Point(double.Parse(p[0], CultureInfo.InvariantCulture), double.Parse(p[1], CultureInfo.InvariantCulture))).ToList());
                    break;
                case ValueTuple<ListView, int, Cell> fila:
                    fila.Item1.NotifyRowTapped(fila.Item2, fila.Item3);
                    break;
            }
        }

        void Pinta()
        {
            _pintar = false;
            _elementos = new List<object>();
            var pantalla = new StringBuilder();
            foreach (var pagina in _visibles.Where(p => !(p is NavigationPage || p is FlyoutPage)))
            {
                pantalla.AppendLine("== " + (string.IsNullOrEmpty(pagina.Title) ? pagina.GetType().Name : pagina.Title));
                Recorre(pagina, pantalla);
            }
            Escribe(pantalla.ToString().TrimEnd());
        }

        void Recorre(Element elemento, StringBuilder pantalla)
        {
            if (elemento is VisualElement visual && !visual.IsVisible)
                return;
            string Numera(object e)
            {
                _elementos.Add(e);
                return "  " + _elementos.Count + ") ";
            }
            switch (elemento)
            {
                case Label etiqueta when !string.IsNullOrEmpty(etiqueta.Text):
                    pantalla.AppendLine("  " + etiqueta.Text);
                    break;
                case Entry entrada when entrada.IsPassword:
                    pantalla.AppendLine(Numera(entrada) + "[" + new string('*', entrada.Text?.Length ?? 0) + "]");
                    break;
                case InputView entrada:
                    pantalla.AppendLine(Numera(entrada) + "[" + entrada.Text + "]");
                    break;
                case Button boton:
                    pantalla.AppendLine(Numera(boton) + "<" + boton.Text + ">");
                    break;
                case Picker lista:
                    pantalla.AppendLine(Numera(lista) + "(" + lista.SelectedItem + ") " + string.Join(" | ", lista.Items.Select((t, i) => i + " " + t)));
                    break;
                case SignaturePadView firma:
                    pantalla.AppendLine(Numera(firma) + "{" + firma.PromptText + ": " + firma.Strokes.Count + " trazos}");
                    break;
                case ListView listView:
                    var celdas = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
                    for (int i = 0; i < celdas.Count; i++)
                    {
                        var textos = new StringBuilder();
                        // Each row is walked into its own buffer and its lines are joined with |.
                        // Any input or button inside a cell is numbered during that walk, before
                        // the row takes its own number.
                        Recorre(celdas[i], textos);
                        pantalla.AppendLine(Numera((listView, i, celdas[i])) + "· " + string.Join(" | ", textos.ToString().Split('\n').Select(t => t.Trim()).Where(t => t != "")));
                    }
                    break;
            }
            // A ListView's cells were already printed as rows, so its logical children are not
            // walked again.
            if (!(elemento is ListView))
                foreach (var hijo in ((IElementController)elemento).LogicalChildren)
                    Recorre(hijo, pantalla);
        }
    }
}
