/*
 * Runs the main window of a tray-resident app that logs in and sends documents through
 * MainController. The constructor wires two BackgroundWorkers (login and document send), a
 * five-second DispatcherTimer that polls the controller, and a tray icon with a menu, then starts
 * an automatic login. The workers call only controller methods. Their completed handlers run back
 * on the UI thread and refresh tabs, labels and buttons from controller.isAutenticado and
 * controller.isArquivoEnviado. Closing the window only hides it to the tray unless isEncerrar was
 * set first, by the Encerrar menu item or by second-instance detection.
 */
using MahApps.Metro.Controls;
using Print_IxvaRel.Controller;
using Print_IxvaRel.Objetos;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Print_IxvaRel.View
{
    public partial class MainView : MetroWindow
    {
        /// <summary>
        /// Also the window's DataContext, so XAML bindings and every handler here share this one
        /// controller's state.
        /// </summary>
        private MainController controller = new MainController();
        /// <summary>
        /// Lives for the whole run; it is disposed only in MetroWindow_Closing when isEncerrar is
        /// true.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();
        /// <summary>
        /// AsyncScannerDeArquivos assigns and starts the instance that actually ticks.
        /// </summary>
        private DispatcherTimer execucao = new DispatcherTimer();

        /// <summary>
        /// Set from the /m argument and read in MetroWindow_Loaded, which hides the window after it
        /// first appears.
        /// </summary>
        private bool inicializaMinimizado = false;
        #region BackgroundWorker
        /// <summary>
        /// InicializaAsyncLogin replaces this worker when a login is restarted while a cancel is
        /// still pending.
        /// </summary>
        private BackgroundWorker asyncLogin { get; set; }
        private BackgroundWorker asyncEnvioArquivo { get; set; }
        #endregion

        public MainView()
        {
            String[] args = Environment.GetCommandLineArgs();

            InitializeComponent();

            // The flag is kept so MetroWindow_Loaded can close this window; the rest of the
            // constructor still runs.
            isSegundaInstancia = controller.ExistOutraInstancia();
            if (isSegundaInstancia)
                controller.AvisaSegundaInstancia();

            base.DataContext = controller;
            // PasswordBox.Password cannot be data-bound in WPF, so the stored password is copied
            // in by hand.
            pswSenha.Password = controller.GetPassword();

            // The document tab stays hidden until a login succeeds.
            HabilitaDocumento(false);
            // Both workers must exist before the btnLogin_Click call below, which reads
            // asyncLogin.IsBusy.
            InicializaAsyncLogin();
            InicializaAsyncEnviaArquivo();

            AsyncScannerDeArquivos();

            NotifyIcon();

            if (args.Contains("/m"))
                inicializaMinimizado = true;

            // Passing this as sender makes btnLogin_Click skip its logout branch, so startup
            // always begins a login with the restored password.
            btnLogin_Click(this, null);
        }

        private void AsyncScannerDeArquivos()
        {
            execucao = new DispatcherTimer();
            execucao.Interval = TimeSpan.FromSeconds(5);
            // Both checks run on every tick before either is tested, so the folder is still
            // scanned on a tick where another-instance signal is also found.
            execucao.Tick += new EventHandler((object s, EventArgs a) =>
            {
                bool isOutraInstancia = controller.ExisteAvisoOutraInstancia();
                bool isScaneou = controller.ScaneiaPasta();
                if (isOutraInstancia || isScaneou)
                {
                    // Tabs are switched only while the window is hidden: the document tab with any
                    // old send notice cleared when logged in, otherwise the configuration tab so
                    // the user can log in.
                    if (controller.isAutenticado & !base.IsVisible)
                    {
                        HabilitaDocumento(controller.isAutenticado);
                        tabDocumento.IsSelected = true;
                        HideLabelAvisoEnvio();
                    }
                    else if (!base.IsVisible)
                    {
                        tabConfiguracoes.IsSelected = true;
                    }

                    // The balloon is shown only for a folder scan, not for a second-instance
                    // signal, and only when the setting is on; 400 is the timeout in milliseconds.
                    if (isScaneou & controller.configuracao.avisarArquivosNovosPasta)
                    {
                        notifyIcon.BalloonTipText = "Novo arquivo!";
                        notifyIcon.ShowBalloonTip(400);
                    }

                    // ShowTela(false) always leaves a hidden window minimized, so this check also
                    // brings back a window hidden to the tray.
                    if (base.WindowState == WindowState.Minimized)
                    {
                        ShowTela(true);
                    }
                }
            });
            execucao.Start();
        }

        #region Acoes Assincronas
        private void InicializaAsyncLogin()
        {
            // Creates a new worker on every call; a previous one is simply replaced.
            asyncLogin = new BackgroundWorker();
            asyncLogin.DoWork += new DoWorkEventHandler(asyncLogin_Execute);
            asyncLogin.RunWorkerCompleted += new RunWorkerCompletedEventHandler(asyncLogin_Retorno);
            // Cancelling only sets CancellationPending; an in-flight login is interrupted by
            // controller.AbortaRequisicao in btnLogin_Click.
            asyncLogin.WorkerSupportsCancellation = true;
        }

        private void InicializaAsyncEnviaArquivo()
        {
            asyncEnvioArquivo = new BackgroundWorker();
            asyncEnvioArquivo.DoWork += new DoWorkEventHandler(asyncEnvioArquivo_Execute);
            asyncEnvioArquivo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(asyncEnvioArquivo_Retorno);
            asyncEnvioArquivo.WorkerSupportsCancellation = true;
        }

        private void asyncLogin_Execute(object sender, DoWorkEventArgs e)
        {
            // The password is read on the UI thread and handed over in e.Argument.
            controller.SetPassword((string)e.Argument);
            // Runs on the worker thread; the outcome is read afterwards from
            // controller.isAutenticado.
            controller.Login();
        }

        private void asyncLogin_Retorno(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception thrown by Login arrives here in e.Error. The UI is still refreshed, so
            // a failed login ends in the "Acesso negado" state.
            if (e.Error != null)
                MessageBox.Show(e.Error.Message);
            HabilitaDocumento(controller.isAutenticado);
            SetEmProgresso(false);
        }

        private void asyncEnvioArquivo_Execute(object sender, DoWorkEventArgs e)
        {
            controller.EnviaDocumento();
        }

        private void asyncEnvioArquivo_Retorno(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after every send, successful or not, so the button and progress bar are always
            // reset.
            pgbEnvio.Visibility = System.Windows.Visibility.Hidden;
            btnEnviarDocumento.Content = "Enviar";
            // Schedules the notice to clear and the window to hide three seconds later, whatever
            // the outcome.
            AvisaArquivoEnviado();

            if (controller.isArquivoEnviado)
            {
                lblAvisoEnvio.Background = Brushes.Green;
                lblAvisoEnvio.Visibility = System.Windows.Visibility.Visible;
                lblAvisoEnvio.Content = "Arquivo enviado.";
                // After a successful send the controller is reset for the next document.
                controller.NovoDocumento();
            }
            else
            {
                lblAvisoEnvio.Background = Brushes.Red;
                lblAvisoEnvio.Visibility = System.Windows.Visibility.Visible;
                lblAvisoEnvio.Content = "Arquivo não foi enviado.";
            }
        }
        #endregion

        #region Main View
        private void NotifyIcon()
        {
            notifyIcon.Icon = Print_IxvaRel.Properties.Resources.logo;
            notifyIcon.Text = "Print IxvaRel";
            notifyIcon.Visible = true;
            notifyIcon.DoubleClick += new EventHandler((object a, EventArgs e) =>
            {
                ShowTela(true);
            });

            System.Windows.Forms.MenuItem itemAbrir = new System.Windows.Forms.MenuItem("Abrir", new EventHandler((object a, EventArgs e) => { ShowTela(true); }));
            System.Windows.Forms.MenuItem itemPastaImpressao = new System.Windows.Forms.MenuItem("Pasta Impressão", new EventHandler((object a, EventArgs e) => { controller.AbrirPastaImpressao(); }));
            // isEncerrar must be set before Close so MetroWindow_Closing lets the close go through
            // and disposes the tray icon.
            System.Windows.Forms.MenuItem itemEncerrar = new System.Windows.Forms.MenuItem("Encerrar", new EventHandler((object a, EventArgs e) => { isEncerrar = true; base.Close(); }));
            System.Windows.Forms.ContextMenu itemMenu = new System.Windows.Forms.ContextMenu();
            itemMenu.MenuItems.Add(itemAbrir);
            itemMenu.MenuItems.Add(itemPastaImpressao);
            itemMenu.MenuItems.Add(itemEncerrar);

            notifyIcon.ContextMenu = itemMenu;
        }

        /// <summary>
        /// When showing, setting Topmost to true and then back to false brings the window to the
        /// front without leaving it pinned. When hiding, it minimizes and hides the window so that
        /// only the tray icon remains.
        /// </summary>
        private void ShowTela(Boolean pShow)
        {
            if (pShow)
            {
                if (!base.IsVisible)
                    base.Show();

                base.WindowState = WindowState.Normal;
                base.Activate();
                base.Topmost = true;
                base.Topmost = false;
                base.Focus();
            }
            else
            {
                base.WindowState = WindowState.Minimized;
                base.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Disabling also moves the selection to the configuration tab, so a hidden tab is never
        /// left selected.
        /// </summary>
        private void HabilitaDocumento(Boolean pHabilita)
        {
            if (pHabilita)
            {
                tabDocumento.Visibility = Visibility.Visible;
                tabDocumento.IsSelected = true;
                lblAvisoLogin.Content = "* Logado.";
                lblAvisoLogin.Background = Brushes.Green;
            }
            else
            {
                tabDocumento.Visibility = Visibility.Hidden;
                tabConfiguracoes.IsSelected = true;
                lblAvisoLogin.Content = "* Acesso negado.";
                lblAvisoLogin.Background = Brushes.Red;
            }
        }

        /// <summary>
        /// Has three outcomes: in progress shows "Cancelar" and the bar, finished and authenticated
        /// shows "Logout", and finished otherwise shows "Login".
        /// </summary>
        public void SetEmProgresso(bool pIsEmProgresso)
        {
            if (pIsEmProgresso)
            {
                lblAvisoLogin.Visibility = System.Windows.Visibility.Hidden;
                BarraProgresso.Visibility = System.Windows.Visibility.Visible;
                btnLogin.Content = "Cancelar";
            }
            else if (controller.isAutenticado)
            {
                BarraProgresso.Visibility = System.Windows.Visibility.Hidden;
                lblAvisoLogin.Visibility = System.Windows.Visibility.Visible;
                btnLogin.Content = "Logout";
            }
            else
            {
                BarraProgresso.Visibility = System.Windows.Visibility.Hidden;
                lblAvisoLogin.Visibility = System.Windows.Visibility.Visible;
                btnLogin.Content = "Login";
            }
        }

        private void AvisaArquivoEnviado()
        {
            // A new one-shot timer on each call; it stops itself in its first tick.
            DispatcherTimer acaoEmDelay = new DispatcherTimer();
            acaoEmDelay.Interval = TimeSpan.FromSeconds(3);
            acaoEmDelay.Tick += new EventHandler((object s, EventArgs a) =>
            {
                HideLabelAvisoEnvio();
                ShowTela(false);
                acaoEmDelay.Stop();
            });
            acaoEmDelay.Start();
        }

        private void HideLabelAvisoEnvio()
        {
            lblAvisoEnvio.Content = "";
            lblAvisoEnvio.Visibility = System.Windows.Visibility.Hidden;
            // From the scanner tick, a window hidden here is minimized, so the WindowState check
            // that follows shows it again.
            if(controller.isArquivoEnviado)
                ShowTela(false);
        }
        #endregion

        #region Eventos
        /// <summary>
        /// There are three paths: a real click while logged in logs out locally. An idle worker
        /// starts a login. A busy worker is cancelled on the first click, and on the next click,
        /// while the cancel is still pending, it is rebuilt and restarted.
        /// </summary>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // The check sender != this excludes the automatic call from the constructor.
            if (controller.isAutenticado & sender != this)
            {
                BarraProgresso.Visibility = System.Windows.Visibility.Hidden;
                lblAvisoLogin.Visibility = System.Windows.Visibility.Hidden;
                btnLogin.Content = "Login";

                HabilitaDocumento(false);
                pswSenha.Password = string.Empty;
                controller.Logout();
            }
            else if (!asyncLogin.IsBusy)
            {
                HabilitaDocumento(false);
                SetEmProgresso(true);
                // The password is read here on the UI thread and passed as the worker argument.
                asyncLogin.RunWorkerAsync(pswSenha.Password);
            }
            else
            {
                if (!asyncLogin.CancellationPending)
                {
                    controller.AbortaRequisicao();
                    asyncLogin.CancelAsync();

                    btnLogin.Content = "Cancelando...";
                }
                else
                {
                    // The old worker stays IsBusy until its DoWork returns, and RunWorkerAsync on
                    // a busy worker throws InvalidOperationException, so a fresh one is created.
                    InicializaAsyncLogin();
                    asyncLogin.RunWorkerAsync(pswSenha.Password);
                    SetEmProgresso(true);
                }
            }
        }

        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            controller.SalvaConfiguracoes();
        }

        private void btnSelecionaPasta_Click(object sender, RoutedEventArgs e)
        {
            controller.SelecionaPasta();
        }

        private void btnSelecionaArquivo_Click(object sender, RoutedEventArgs e)
        {
            controller.SelecionaArquivo();
        }

        private void btnEnviarDocumento_Click(object sender, RoutedEventArgs e)
        {
            lblAvisoEnvio.Visibility = Visibility.Hidden;

            // Starting and cancelling both depend on ValidaEnvio; when it returns false, the click
            // does nothing beyond hiding the notice.
            if (controller.ValidaEnvio())
            {
                if (!asyncEnvioArquivo.IsBusy)
                {
                    pgbEnvio.Visibility = System.Windows.Visibility.Visible;
                    btnEnviarDocumento.Content = "Enviando...";
                    asyncEnvioArquivo.RunWorkerAsync();
                }
                else
                {
                    // A click during a send cancels it; the completed handler still runs and
                    // reports the result.
                    pgbEnvio.Visibility = System.Windows.Visibility.Hidden;
                    btnEnviarDocumento.Content = "Cancelando...";
                    asyncEnvioArquivo.CancelAsync();
                    controller.AbortaRequisicao();
                }
            }
        }

        private void cbxPastas_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            controller.SubPastasRefresh();
        }
        #endregion

        #region TabItem Documento
        private void lblVencimento_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, so MouseLeave must set it
            // back to the arrow.
            Mouse.OverrideCursor = Cursors.Hand;
            var lbl = sender as Label;
            lbl.Foreground = Brushes.Black;
        }

        private void lblVencimento_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
            var lbl = sender as Label;
            // Restores the label's resting foreground colour.
            lbl.Foreground = (Brush)new BrushConverter().ConvertFrom("#FF990000");
        }

        private void rdbVencimento_Checked(object sender, RoutedEventArgs e)
        {
            // The controller's maturity type and the visible field group change together, so only
            // fields for the checked option are shown.
            controller.SetTipoVencimento(TipoVencimento.VencimentoAviso);
            controller.HideCamposVencimento(false);
            controller.HideCamposExclusao(true);
        }

        private void rdbExclusao_Checked(object sender, RoutedEventArgs e)
        {
            controller.SetTipoVencimento(TipoVencimento.Exclusao);
            controller.HideCamposVencimento(true);
            controller.HideCamposExclusao(false);
        }
        #endregion

        #region Melhorias
        private void MetroWindow_StateChanged(object sender, EventArgs e)
        {
        }

        private bool isEncerrar = false;
        private bool isSegundaInstancia = false;

        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(isEncerrar)
                notifyIcon.Dispose();

            // Unless isEncerrar is set, the close is cancelled and the window is hidden to the
            // tray; ShowTela(false) runs in both cases.
            e.Cancel = !isEncerrar;
            ShowTela(false);
        }

        private void lblDireitosReservados_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Label) 
                (sender as Label).Foreground = Brushes.Blue;
            
                // The cursor changes even when sender is not a Label.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }

        private void lblDireitosReservados_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Label) 
                (sender as Label).Foreground = Brushes.Black;
            
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void lblDireitosReservados_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the address through the shell, so the default browser handles it.
            Process.Start("http://www.empresa.example/");
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A second instance closes itself as soon as its window has loaded, with isEncerrar
            // set so the close is not turned into a hide.
            if (isSegundaInstancia)
            {
                isEncerrar = true;
                base.Close();
            }

            // The window hides only after it has loaded, so a /m start goes straight to the tray.
            if (inicializaMinimizado)
                ShowTela(false);
        }

        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            controller.DadosDocumentoRefresh();
        }
        #endregion
    }
}
