namespace GalvoRix
{
	public class BusinessQueryValue : Microsoft.SharePoint.SPFieldMultiColumnValue
	{
		/// <summary>
		/// 나중에 필드가 추가되도 version up을 하지 않아도 되도록 settingvalue를 상속받아 처리하는 방식을 배제함 
		/// </summary>
		const int NUMBER_FIELDS = 2; // 2 is the number of columns of the dynamic column

		/// <summary>
		/// Allocates two slots; DisplayValue uses index 0 and SavedValue index 1, so NUMBER_FIELDS
		/// must stay at least 2.
		/// </summary>
		public BusinessQueryValue() : base(NUMBER_FIELDS) {
			DisplayValue = ""; // display selected value
			SavedValue = ""; // UI를 위한 설정값(DisplayType etc)														
		}

		/// <summary>
		/// Here the slot count comes from the stored multi-column string, not NUMBER_FIELDS.
		/// </summary>
		public BusinessQueryValue(string value) : base(value) {
		}
		
		//field one
		public string DisplayValue {
			get { return base[0]; }
			set { base[0] = value; }
		}

		//field two
		public string SavedValue {
			get { return base[1]; }
			set { base[1] = value; }
		}
	}
}
