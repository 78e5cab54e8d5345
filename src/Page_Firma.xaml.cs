/*
 * Shows a signature pad, opened modally from a guide page, and saves the drawn signature onto the
 * guide record. Pressing the capture button copies the pad's PNG stream into a byte array, stores
 * it as Base64 in the guide's Firma field, saves it through connDB.UpdateGuia and closes the
 * modal. The back button has the guide page reload its data before closing.
 */
using System;
using System.IO;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RenraLix
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Page_Firma : ContentPage
	{
		private Guia_Class _guia;
		private Page_Guia _pagina;

		public Page_Firma(Guia_Class guia,Page_Guia pagina)
		{
			this._guia = new Guia_Class();
			this._guia = guia;
			this._pagina = pagina;

			InitializeComponent();

			btnObtieneFirma.Clicked += BtnObtieneFirma_Clicked;
			btnRegesar.Clicked += BtnRegesar_Clicked;

		}

		//************************ REGRESA A PANTALLA GUIA
		private async void BtnRegesar_Clicked(object sender, EventArgs e)
		{
			// Reloads the guide page first so it shows current data once this modal is gone.
			this._pagina.CargaDatos();

			await Navigation.PopModalAsync();
		}

        //************************ RECUPERA FIRMA
        //********Tomado de https://docs.microsoft.com/en-us/xamarin/xamarin-forms/app-fundamentals/signature-pad 
        private async void BtnObtieneFirma_Clicked(object sender, EventArgs e)
        {
            try
            {
                var imageStream = await padView.GetImageStreamAsync(SignatureImageFormat.Png, Color.Black, Color.White, true, true);

                // A null stream is treated as an empty signature and reported in the else branch.
                if (imageStream != null)
                {
                    byte[] img = ConvierteImage(imageStream);
                    this._guia.Firma = Convert.ToBase64String(img);

                    using (connDB conn = new connDB())
                    {
                        conn.UpdateGuia(this._guia);
                    }

                    //regresa a la pagina Guia
                    await Navigation.PopModalAsync();
                }
                else
                {
                    await DisplayAlert("Error...", "La firma está vacía.", "ok");
                }
            }
            catch (Exception ex)
            {
                // Any failure in capture, conversion or the database update is shown as an alert,
                // and the page stays open.
                await DisplayAlert("Error...", ex.Message, "ok");
            }
            finally
            {
                GC.Collect();
            }
        }

		//************************ COVIERTE IMAGEN **********************************
		public string ImageToBase64(Image image)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				string data = Convert.ToBase64String(ms.ToArray());
				return data;
			}
		}

		//***********************VIA DE CONVERSION DE IMAGEN*************************
		public static byte[] ConvierteImage(Stream input)
		{
			// Reads in 16 KB chunks (16 * 1024 = 16384 bytes) until Read returns 0, so input of
			// any length is returned whole; an empty stream gives a zero-length array.
			byte[] buffer = new byte[16 * 1024];
			using (MemoryStream ms = new MemoryStream())
			{
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					ms.Write(buffer, 0, read);
				}
				return ms.ToArray();
			}
		}

	}
}
