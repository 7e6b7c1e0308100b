/*
 * Shows a checkbox tree of one sample file's sections, with each section's lines grouped under CPU
 * nodes when the file is multi-CPU, and writes each check change straight back to the model
 * objects kept in the node tags. DoIt fills the tree from the model and blocks in a modal dialog
 * until OK hides the form, and the AfterCheck handler applies every toggle as it happens.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TimeDoctorII
{
    public class LineList : Form
    {
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TreeView treeView1;

        public LineList()
        {
            InitializeComponent();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing ) {
                if( components != null ) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.button1.Location = new System.Drawing.Point(136, 272);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(80, 24);
            this.button1.TabIndex = 1;
            this.button1.Text = "&OK";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // treeView1
            // 
            this.treeView1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right);
            this.treeView1.CheckBoxes = true;
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(224, 264);
            this.treeView1.TabIndex = 2;
            this.treeView1.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterCheck);
            // 
            // LineList
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(226, 303);
            this.Controls.Add(this.treeView1);
            this.Controls.Add(this.button1);
            this.Name = "LineList";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Add Rows";
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Builds one top-level node per section of the file that owns hit_sec, so every section is
        /// listed, not just the one passed in; the node for hit_sec is expanded and later selected,
        /// then the call blocks in ShowDialog until the dialog is closed or hidden.
        /// </summary>
        public void DoIt(SampleFile file,SampleLines hit_sec)
        {
            TreeNode topnode = null;
            foreach(SampleLines sec in hit_sec.File.Sections) {
                TreeNode sec_node = new TreeNode(sec.Name);
                treeView1.Nodes.Add(sec_node);
                sec_node.Tag = sec;
                sec_node.Checked = !sec.Collapsed;
                if (sec == hit_sec) {
                    topnode = sec_node;
                    sec_node.Expand();
                }
                // With several CPUs, every section repeats the full CPU list, and for each CPU the
                // whole section is scanned to pick out that CPU's lines.
                if (sec.File.MultiCPU) {
                    foreach(SampleCPU cpu in sec.File.CPUs) {
                        TreeNode cpu_node = new TreeNode(cpu.Name);
                        sec_node.Nodes.Add(cpu_node);
                        cpu_node.Checked = cpu.Visible;
                        cpu_node.Tag = cpu;
                        if (cpu.Visible)
                            cpu_node.Expand();
                        foreach(SampleLine line in sec) {
                            if (line.CPU == cpu) {
                                TreeNode line_node = new TreeNode(line.Name);
                                cpu_node.Nodes.Add(line_node);
                                line_node.Checked = line.SelfVisible;
                                line_node.Tag = line;
                            }
                        }
                    }
                } else {
                    foreach(SampleLine line in sec) {
                        TreeNode line_node = new TreeNode(line.Name);
                        sec_node.Nodes.Add(line_node);
                        line_node.Checked = line.SelfVisible;
                        line_node.Tag = line;
                    }
                }
            }
            // Stays null if hit_sec is not among the file's sections, in which case no node is
            // selected.
            treeView1.SelectedNode = topnode;
            ShowDialog();
        }

        private void button1_Click(object sender, System.EventArgs e)
        {
            // Hiding a form shown with ShowDialog ends its modal loop, so DoIt returns here.
            Hide();
        }

        /// <summary>
        /// Static, so one guard is shared by every LineList instance; it makes checks set from
        /// inside the handler return at once instead of being processed again.
        /// </summary>
        private static bool recurse = false;

        private void treeView1_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (!recurse) {
                recurse = true;
                // A CPU toggle also sets the check on each second-level node, in every section,
                // whose tag is that same CPU object.
                if (e.Node.Tag is SampleCPU) {
                    SampleCPU cpu=(SampleCPU)e.Node.Tag;
                    cpu.Visible = e.Node.Checked;
                    foreach(TreeNode sec_node in treeView1.Nodes) {
                        foreach(TreeNode line_node in sec_node.Nodes) {
                            SampleCPU line_cpu = (SampleCPU)line_node.Tag;
                            if (cpu == line_cpu)
                                line_node.Checked=e.Node.Checked;
                        }
                    }
                } else if (e.Node.Tag is SampleLines) {
                    SampleLines section = (SampleLines)e.Node.Tag;
                    // A checked section is an expanded one, so the flag is stored inverted.
                    section.Collapsed = !e.Node.Checked;
                } else if (e.Node.Tag is SampleLine) {
                    SampleLine line=(SampleLine)e.Node.Tag;
                    line.Visible = e.Node.Checked;
                }
                recurse = false;
            }
        }
    }
}
