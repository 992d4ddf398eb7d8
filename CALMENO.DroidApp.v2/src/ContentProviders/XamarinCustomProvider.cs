/*
 * Content provider that only works at creation. In OnCreate it overlays the AGConnect services
 * config with a stream from HmsLazyInputStream, which loads agconnect-services.json from the
 * assets. Android creates providers before Application.OnCreate, so the config is in place early.
 * The query, insert, update, delete and type methods are not served.
 */
using System;
using Android.Content;
using Android.Database;
using Android.Net;
using CALMENO.DroidApp.v2.Classes;
using Huawei.Agconnect.Config;

namespace CALMENO.DroidApp.v2.ContentProviders
{
    [ContentProviderAttribute(new string[] { "com.huawei.cheesecake.XamarinCustomProvider" })]
    class XamarinCustomProvider : ContentProvider
    {
        public override int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            throw new NotImplementedException();
        }

        public override string GetType(Android.Net.Uri uri)
        {
            throw new NotImplementedException();
        }

        public override Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values)
        {
            throw new NotImplementedException();
        }

        public override bool OnCreate()
        {
            AGConnectServicesConfig config = AGConnectServicesConfig.FromContext(Context);
            // The overlay reads its stream lazily; if the asset cannot be opened, the stream
            // getter logs and returns null.
            config.OverlayWith(new HmsLazyInputStream(Context));
            return false;
        }

        public override ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            throw new NotImplementedException();
        }

        public override int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs)
        {
            throw new NotImplementedException();
        }
    }
}
