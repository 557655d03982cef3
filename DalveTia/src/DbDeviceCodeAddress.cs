namespace DalveTia
{
	using System;

    using SQLite;

    /// <summary>
    /// Device code and MAC address database record
    /// </summary>
    public class DbDeviceCodeAddress
    {
        #region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DbDeviceCodeAddress"/> class.
		/// </summary>
		public DbDeviceCodeAddress()
        {
        }

      

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [PrimaryKey, AutoIncrement]
		public int Id{get;set;}

        /// <summary>
        /// Gets or sets the device code.
        /// </summary>
        /// <value>The device code.</value>
        public String DeviceCode { get; set; }

        /// <summary>
        /// Gets or sets the device mac adress.
        /// </summary>
        /// <value>The device mac adress.</value>
        public String DeviceMacAdress { get; set; }

        #endregion
    }
}
