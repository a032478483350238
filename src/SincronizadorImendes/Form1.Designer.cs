namespace SincronizadorImendes
{
    partial class Form1
    {
        /// <summary>
        /// Variável de designer necessária.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Limpar os recursos que estão sendo usados.
        /// </summary>
        /// <param name="disposing">true se for necessário descartar os recursos gerenciados; caso contrário, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código gerado pelo Windows Form Designer

        /// <summary>
        /// Método necessário para suporte ao Designer - não modifique
        /// o conteúdo deste método com o editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnSincronizar = new System.Windows.Forms.Button();
            this.btnRequisitarTodos = new System.Windows.Forms.Button();
            this.btnRemoverDevolvidos = new System.Windows.Forms.Button();
            this.lstLog = new System.Windows.Forms.ListBox();
            this.dgvDevolvidos = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDevolvidos)).BeginInit();
            this.SuspendLayout();
            // 
            // btnSincronizar
            // 
            this.btnSincronizar.Location = new System.Drawing.Point(12, 12);
            this.btnSincronizar.Name = "btnSincronizar";
            this.btnSincronizar.Size = new System.Drawing.Size(140, 30);
            this.btnSincronizar.TabIndex = 0;
            this.btnSincronizar.Text = "Sincronizar";
            this.btnSincronizar.UseVisualStyleBackColor = true;
            this.btnSincronizar.Click += new System.EventHandler(this.btnSincronizar_Click);
            // 
            // btnRequisitarTodos
            // 
            this.btnRequisitarTodos.Location = new System.Drawing.Point(158, 12);
            this.btnRequisitarTodos.Name = "btnRequisitarTodos";
            this.btnRequisitarTodos.Size = new System.Drawing.Size(140, 30);
            this.btnRequisitarTodos.TabIndex = 1;
            this.btnRequisitarTodos.Text = "Requisitar todos";
            this.btnRequisitarTodos.UseVisualStyleBackColor = true;
            this.btnRequisitarTodos.Click += new System.EventHandler(this.btnRequisitarTodos_Click);
            // 
            // btnRemoverDevolvidos
            // 
            this.btnRemoverDevolvidos.Location = new System.Drawing.Point(304, 12);
            this.btnRemoverDevolvidos.Name = "btnRemoverDevolvidos";
            this.btnRemoverDevolvidos.Size = new System.Drawing.Size(140, 30);
            this.btnRemoverDevolvidos.TabIndex = 2;
            this.btnRemoverDevolvidos.Text = "Remover devolvidos";
            this.btnRemoverDevolvidos.UseVisualStyleBackColor = true;
            this.btnRemoverDevolvidos.Click += new System.EventHandler(this.btnRemoverDevolvidos_Click);
            // 
            // lstLog
            // 
            this.lstLog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstLog.FormattingEnabled = true;
            this.lstLog.HorizontalScrollbar = true;
            this.lstLog.Location = new System.Drawing.Point(12, 48);
            this.lstLog.Name = "lstLog";
            this.lstLog.Size = new System.Drawing.Size(760, 225);
            this.lstLog.TabIndex = 3;
            // 
            // dgvDevolvidos
            // 
            this.dgvDevolvidos.AllowUserToAddRows = false;
            this.dgvDevolvidos.AllowUserToDeleteRows = false;
            this.dgvDevolvidos.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvDevolvidos.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDevolvidos.Location = new System.Drawing.Point(12, 279);
            this.dgvDevolvidos.Name = "dgvDevolvidos";
            this.dgvDevolvidos.ReadOnly = true;
            this.dgvDevolvidos.Size = new System.Drawing.Size(760, 270);
            this.dgvDevolvidos.TabIndex = 4;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.dgvDevolvidos);
            this.Controls.Add(this.lstLog);
            this.Controls.Add(this.btnRemoverDevolvidos);
            this.Controls.Add(this.btnRequisitarTodos);
            this.Controls.Add(this.btnSincronizar);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sincronizador iMendes";
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvDevolvidos)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnSincronizar;
        private System.Windows.Forms.Button btnRequisitarTodos;
        private System.Windows.Forms.Button btnRemoverDevolvidos;
        private System.Windows.Forms.ListBox lstLog;
        private System.Windows.Forms.DataGridView dgvDevolvidos;
    }
}
