namespace Misarel.Utils.Components
{
    using System;
    using System.ComponentModel;
    using System.Timers;

    public class DelayEventCompanent : Component
    {
        #region Поля

        public EventHandler StartEvent;
        private readonly object _lockObj = new object();
        private System.Timers.Timer delayTimer;

        #endregion

        #region Инициализация

        private System.ComponentModel.IContainer components = null;

        public DelayEventCompanent()
        {
            this.InitializeComponent();
        }

        public DelayEventCompanent(IContainer container)
        {
            container.Add(this);

            this.InitializeComponent();
        }

        #endregion

        #region Свойства

        public double Interval { get { return this.delayTimer.Interval; } set { this.delayTimer.Interval = value; } }

        #endregion

        #region Методы

        public void Start()
        {
            this.delayTimer.Stop();
            lock (_lockObj)
            {
                this.delayTimer.Start();
            }
        }

        private void delayTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.delayTimer.Stop();// только один обработчик запускаем
            lock (_lockObj)
            {
                this.StartEvent.Raise(this, e);
            }
        }

        #endregion

        #region Инициализация

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing) this.delayTimer.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.delayTimer = new System.Timers.Timer();
            ((System.ComponentModel.ISupportInitialize)(this.delayTimer)).BeginInit();
            // 
            // delayTimer
            // 
            this.delayTimer.Interval = 500;
            this.delayTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.delayTimer_Elapsed);
            ((System.ComponentModel.ISupportInitialize)(this.delayTimer)).EndInit();
        }

        #endregion
    }
}
