using System;
using System.Runtime.Serialization;

namespace Belvinix.Common.Export
{
	/// <summary>
	/// Defines the <see cref="InsuranceData" />
	/// </summary>
	[Serializable]
	[DataContract]
	public class InsuranceData
	{
		/// <summary>
		/// Gets or sets the ClientId
		/// </summary>
		[DataMember]
		public int ClientId { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether IsStuff
		/// </summary>
		[DataMember]
		public bool IsStuff { get; set; }

		/// <summary>
		/// Gets or sets the FirstName
		/// </summary>
		[DataMember]
		public string FirstName { get; set; }

		/// <summary>
		/// Gets or sets the LastName
		/// </summary>
		[DataMember]
		public string LastName { get; set; }

		/// <summary>
		/// Gets or sets the SecondName
		/// </summary>
		[DataMember]
		public string SecondName { get; set; }

		/// <summary>
		/// Gets or sets the Info
		/// </summary>
		[DataMember]
		public string Info { get; set; }

		/// <summary>
		/// Gets or sets the Passport
		/// </summary>
		[DataMember]
		public string Passport { get; set; }

		/// <summary>
		/// Gets or sets the DrivingLicence
		/// </summary>
		[DataMember]
		public string DrivingLicence { get; set; }

		/// <summary>
		/// Gets or sets the ArmyPassport
		/// </summary>
		[DataMember]
		public string ArmyPassport { get; set; }

		/// <summary>
		/// Gets or sets the Document
		/// </summary>
		[DataMember]
		public string Document { get; set; }

		/// <summary>
		/// Gets or sets the Phone
		/// </summary>
		[DataMember]
		public string Phone { get; set; }

		/// <summary>
		/// Gets or sets the Address
		/// </summary>
		[DataMember]
		public string Address { get; set; }

		/// <summary>
		/// Gets or sets the Email
		/// </summary>
		[DataMember]
		public string Email { get; set; }

		/// <summary>
		/// Gets or sets the Birthday
		/// </summary>
		[DataMember]
		public DateTime Birthday { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether IsVip
		/// </summary>
		[DataMember]
		public bool IsVip { get; set; }

		/// <summary>
		/// Gets or sets the TransactionId
		/// </summary>
		[DataMember]
		public int TransactionId { get; set; }

		/// <summary>
		/// Gets or sets the TransTime
		/// </summary>
		[DataMember]
		public DateTime TransTime { get; set; }

		/// <summary>
		/// Gets or sets the Amount
		/// </summary>
		[DataMember]
		public decimal Amount { get; set; }

		/// <summary>
		/// Gets or sets the InsuranceId
		/// </summary>
		[DataMember]
		public int InsuranceId { get; set; }

		/// <summary>
		/// Gets or sets the InsuranceCategoryId
		/// </summary>
		[DataMember]
		public int InsuranceCategoryId { get; set; }

		/// <summary>
		/// Gets or sets the NN
		/// </summary>
		[DataMember]
		public string NN { get; set; }

		/// <summary>
		/// Gets or sets the From
		/// </summary>
		[DataMember]
		public DateTime From { get; set; }

		/// <summary>
		/// Gets or sets the To
		/// </summary>
		[DataMember]
		public DateTime To { get; set; }

		/// <summary>
		/// Gets or sets the InsuranceName
		/// </summary>
		[DataMember]
		public string InsuranceName { get; set; }

		/// <summary>
		/// Gets or sets the PayAmount
		/// </summary>
		[DataMember]
		public decimal PayAmount { get; set; }
	}
}
