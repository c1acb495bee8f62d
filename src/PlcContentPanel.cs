/*
 * Scrolling panel that shows one PlcTableViewCell per PLC, stacked top to bottom. On Load it reads
 * the saved Document, adds a cell for each stored PLC, and only then sets initialized. From that
 * point every add or remove writes the list back with SaveChanges, and newly added cells are
 * started. ReloadCells re-lays all cells and leaves nextLocation.Y at their total height, which
 * ValidateScrollView uses to decide whether vertical scrolling is needed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
	
namespace PlcKit
{
	public class PlcContentPanel : UserControl
	{
		/// <summary>
		/// Never added to the panel; built in the constructor only to measure the width a cell
		/// needs for AdjustWidth.
		/// </summary>
		private PlcTableViewCell dummyCell;

		private IList<PlcTableViewCell> cells = new List<PlcTableViewCell>();
		private PlcTableViewCell currentCell;
		/// <summary>
		/// Bottom of the last laid-out cell, reset and advanced by ReloadCells.
		/// </summary>
		private Point nextLocation = Point.Empty;
		
		/// <summary>
		/// False while LoadPlcs runs, so loading neither saves the document back nor starts cells.
		/// </summary>
		private bool initialized = false;
		
		private System.ComponentModel.IContainer components = null;
		
		public PlcContentPanel()
			: base()
		{
			InitializeComponent();
			
			dummyCell = new PlcTableViewCell(this);
		}

		public IList<PlcTableViewCell> Cells
		{
			get
			{ 
				return cells;
			}
		}
		
		/// <summary>
		/// Returns a new list on each call, in cell order; changing it does not change the panel.
		/// </summary>
		public IList<Plc> Plcs
		{
			get
			{
				IList<Plc> plcs = new List<Plc>();
				
				foreach(var cell in cells)
				{
					plcs.Add(cell.Plc);
				}
				
				return plcs;
			}
		}
		
		PlcTableViewCell CurrentCell
		{
			get
			{
				return this.currentCell;
			}
			set
			{
				this.currentCell = value;
			}
		}
		
		public void AddPlc(Plc plc)
		{
			this.CurrentCell = new PlcTableViewCell(this);
			this.CurrentCell.Plc = plc;
			
			cells.Add(CurrentCell);
			ReloadCells();
			ValidateScrollView();
			SaveChanges();
			
			if (initialized)
			{
				CurrentCell.StartAction();
			}
			
			AdjustWidth();
		}
		
		public void RemoveCell(PlcTableViewCell cell)
		{
			// Selection moves to the cell now at the same index, or to the new last one: removing
			// c from a, b, c selects b, removing b selects c, and an empty list or unknown cell
			// clears it.
			int deletedItemIndex = cells.IndexOf(cell);

			if (this.Controls.Contains(cell) == true)
			{
				this.Controls.Remove(cell);
			}
			
			cells.Remove(cell);
			
			if (deletedItemIndex >= cells.Count)
                deletedItemIndex = cells.Count - 1;
			
			if (deletedItemIndex >= 0)
			{
				this.CurrentCell = cells[deletedItemIndex];
			}
			else
			{
				this.CurrentCell = null;
			}
			
			ReloadCells();
			SaveChanges();
		}

		private void ReloadCells()
		{
			foreach (PlcTableViewCell cell in cells)
			{
				if (this.Controls.Contains(cell) == true)
				{
					this.Controls.Remove(cell);
				}
			}
			
			// Cells are placed edge to edge: three 40-pixel cells go at Y 0, 40 and 80, leaving
			// nextLocation.Y at 120.
			nextLocation = Point.Empty;
            foreach (PlcTableViewCell cell in this.cells)
            {
				cell.Location = nextLocation;
				this.Controls.Add(cell);
				nextLocation.Y += cell.Height;
			}
			
			this.ScrollControlIntoView(CurrentCell);
		}
		
		private void AdjustWidth()
		{
	    	
	    	if (dummyCell != null)
	    	{
	    		// Resizes the panel so its client width equals a cell's width: a 400-pixel cell
	    		// and a 383-pixel client add 17.
	    		int widthDifference = dummyCell.Width - this.ClientRectangle.Width;
	    		this.Width += widthDifference;
	    	}
	    	else if (cells.Count > 0)
	    	{
	    		int widthDifference = cells[0].Width - this.ClientRectangle.Width;
	    		this.Width += widthDifference;
	    	}
	    }
	    
    	public void StartAll()
    	{
    		foreach (PlcTableViewCell cell in cells)
    		{
    			cell.Plc.Start();
    		}
	    }
	    
	    public void StopAll()
	    {
    		foreach (PlcTableViewCell cell in cells)
    		{
    			cell.Plc.Stop();
    		}
    	}

		void PlcContentPanel_Load(object sender, EventArgs e)
		{
	    	// Layout is fixed up before LoadPlcs, which adds cells and then sets initialized.
	    	ValidateScrollView();
	    	AdjustWidth();
	    	LoadPlcs();
		}
		
		private void LoadPlcs()
		{
			Document document = Document.Load();
			if (document != null)
			{
	    		foreach (Plc plc in document.Plcs)
				{
	    			AddPlc(plc);
	    		}
			}
			
			initialized = true;
		}
		
		void PlcContentPanel_Resize(object sender, EventArgs e)
		{
			
		}
		
		/// <summary>
		/// Set while ValidateScrollView toggles the scroll bars, so the SizeChanged this triggers
		/// does not re-enter it.
		/// </summary>
		bool adjustingScrollView = false;
		void PlcContentPanel_SizeChanged(object sender, EventArgs e)
		{
	    	if (adjustingScrollView == false)
			{
	    		this.ValidateScrollView();
	    	}
	    }
	    
	    public void ValidateScrollView()
	    {
	    	try
	    	{
		    	adjustingScrollView = true;
		    	
		    	this.AutoScroll = false;
		    	
		    	this.HorizontalScroll.Enabled = false;
				this.HorizontalScroll.Visible = false;
				
		    	this.VerticalScroll.Visible = true;
		    	
		    	// Scrolling is enabled only when the stacked cells are taller than the visible
		    	// area.
		    	if (this.ClientRectangle.Height < nextLocation.Y)
		    	{
		    		this.VerticalScroll.Enabled = true;
		    		this.AutoScroll = true;
		    	}
		    	else
		    	{
		    		this.AutoScroll = false;
		    		this.VerticalScroll.Enabled = false;
		    	}
		    }
		    catch (Exception)
		    {
		    	// ignored. 
		    }
		    finally
		    {
		    	adjustingScrollView = false;
		    }
	    }
	    
	    public void SaveChanges()
	    {
	    	if (initialized == true)
	    	{
		    	// Reloads the saved document, then replaces its PLC list with the PLCs of the
		    	// current cells.
		    	var document = Document.Load();

                document.Plcs = this.Plcs;
                
	    		Document.SaveChanges(document);
	    	}
	    }
	    
	    public void StopAndQuitAll()
	    {
	    	foreach (PlcTableViewCell cell in this.cells)
	    	{
	    		cell.Plc.Quit();
	    	}
	    }
		  
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// PlcContentPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Desktop;
			this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.Name = "PlcContentPanel";
			this.Size = new System.Drawing.Size(387, 298);
			this.Load += new System.EventHandler(this.PlcContentPanel_Load);
			this.Resize += new System.EventHandler(this.PlcContentPanel_Resize);
			this.SizeChanged += new System.EventHandler(this.PlcContentPanel_SizeChanged);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
